/*
 * Holds one channel's id, type and attributes together with bindable state about the programme on
 * air now. Assigning TvProgramms calls UpdateOnlineTvProgramm, which picks the programme whose
 * time window contains App.AppDateTime. If today's list starts later than now, it falls back to
 * the last programme of the previous day, fetched over HTTP. The chosen programme is marked online
 * and assigned to TvProgramm, whose setter derives the title, the combined label, the duration and
 * the progress. Each setter raises PropertyChanged with its own name, and IsFavorite reads and
 * writes the favourites collection in application settings by id.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace TelvoZo
{
    public class Channel : INotifyPropertyChanged, IPrototype<Channel>
    {
        public string id { get; set; }
        public string type { get; set; }
        public ChannelAttributes attributes { get; set; }

        private string programmTitle;
        public string ProgrammTitle
        {
            get => programmTitle;
            set
            {
                programmTitle = value;
                OnPropertyChanged();
            }
        }

        private TvProgramm tvProgramm;
        public TvProgramm TvProgramm
        {
            get
            {
                return tvProgramm;
            }
            set
            {
                tvProgramm = value;

                if (tvProgramm != null && tvProgramm.attributes != null)
                {
                    // for ChannelGuid
                    ProgrammTitle = tvProgramm.attributes.title;
                    // Combines the channel name and the programme title, for example "News 24:
                    // Evening Report".
                    ChannelWithProgrammTitle = attributes.name + ": " + ProgrammTitle;
                    // Duration in seconds: a programme from 10:00 to 11:30 gives 5400.
                    TvProgrammDuration = (tvProgramm.attributes.finish_at - tvProgramm.attributes.start_at).TotalSeconds;

                    // строка ниже нужна обязательно чтобы присвоить в случае с offline tvProgramm после того как программа стала online значение progress
                    if (tvProgramm.IsOnline)
                    {
                        // Seconds elapsed since the programme started: with AppDateTime at 10:15
                        // and a start of 10:00 this gives 900.
                        TvProgrammProgress = (App.AppDateTime - tvProgramm.attributes.start_at).TotalSeconds;
                    }
                }
                else
                {
                    // Only the title is reset here; the label, duration and progress keep their
                    // previous values.
                    ProgrammTitle = "Нет телепрограммы";
                }

                OnPropertyChanged();
            }
        }

        private List<TvProgramm> tvProgramms;
        public List<TvProgramm> TvProgramms
        {
            get
            {
                return tvProgramms;
            }
            set
            {
                tvProgramms = value;

                if (tvProgramms == null)
                {
                    // в очень редких случаях это возможно, для каналов по типу Индийского канала
                    ProgrammTitle = "Ошибка";
                    // The list is replaced with an empty one so later reads never see null.
                    // UpdateOnlineTvProgramm is not called in this branch, so TvProgramm keeps
                    // whatever it held before.
                    tvProgramms = new List<TvProgramm>();
                }
                else
                {
                    UpdateOnlineTvProgramm();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and TvProgramm may be assigned only
        /// after the yesterday fetch completes.
        /// </summary>
        public async void UpdateOnlineTvProgramm()
        {
            TvProgramm tvProgramm = null;
            if (TvProgramms != null)
            {
                // Both comparisons are strict, so a programme starting exactly at App.AppDateTime
                // is not matched at that instant.
                tvProgramm = TvProgramms.Where(tp => tp.attributes != null && tp.attributes.start_at < App.AppDateTime && tp.attributes.finish_at > App.AppDateTime).FirstOrDefault();

                // Treats the first entry as the earliest programme. If it starts after now (for
                // example, a list beginning at 05:00 while it is 02:00), the current show must
                // have begun the previous day.
                if (tvProgramm == null && TvProgramms != null && TvProgramms.Count > 0
                    && TvProgramms[0].attributes != null && TvProgramms[0].attributes.start_at > App.AppDateTime)
                {
                    // The last programme of the previous calendar day is taken as the one still
                    // running past midnight.
                    var TvProgrammsYesterday = await Utils.GetTvProgrammByChannelAndDate(this, App.AppDateTime.AddDays(-1).Date, MainWindow.httpClient);
                    if (TvProgrammsYesterday.Count > 0)
                        tvProgramm = TvProgrammsYesterday.Last();
                }
            }

            // Setting IsOnline also clears IsArchive on the programme.
            if (tvProgramm != null)
                tvProgramm.IsOnline = true;

            // Assigning through the property runs its setter, so even a null result updates the
            // title to the no-programme text.
            this.TvProgramm = tvProgramm;
        }

        private double tvProgrammProgress;
        public double TvProgrammProgress // для отображения в прогресс баре текущего эфира (TVGuide)
        {
            get => tvProgrammProgress;
            set
            {
                tvProgrammProgress = value;

                // Copies the progress into an archived programme only when the new value is less
                // than 2 seconds ahead of its stored progress, or is behind it. With 100 stored,
                // 101.5 is copied but 105 is not.
                if (this.TvProgramm != null && TvProgramm.IsArchive && (value - TvProgramm.TvProgrammProgress) < 2)
                {
                    TvProgramm.TvProgrammProgress = value;
                }

                OnPropertyChanged();
            }
        }

        private double tvProgrammDuration;
        public double TvProgrammDuration
        {
            get => tvProgrammDuration;
            set
            {
                tvProgrammDuration = value;
                OnPropertyChanged();
            }
        }

        private string channelWithProgrammTitle;
        public string ChannelWithProgrammTitle
        {
            get => channelWithProgrammTitle;
            set
            {
                channelWithProgrammTitle = value;
                OnPropertyChanged();
            }
        }

        public bool IsFavorite
        {
            get
            {
                // The result is simply whether this id is in the settings collection.
                if (Properties.Settings.Default.FavoriteChannels.Contains(id))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                // The Contains checks keep ids unique in the collection; the setter does not save
                // the settings itself.
                if (value)
                {
                    if (Properties.Settings.Default.FavoriteChannels.Contains(id) == false)
                    {
                        Properties.Settings.Default.FavoriteChannels.Add(id);
                    }
                }
                else
                {
                    if (Properties.Settings.Default.FavoriteChannels.Contains(id) == true)
                    {
                        Properties.Settings.Default.FavoriteChannels.Remove(id);
                    }
                }
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the name of the calling property.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        // https://www.infoworld.com/article/3572757/how-to-use-c-object-cloning.html
        public Channel CreateDeepCopy()
        {
            // MemberwiseClone copies fields one level deep, so the copy shares attributes, the
            // programme lists and the image with the original.
            return (Channel)this.MemberwiseClone();
        }

        /// <summary>
        /// Stored as object and cast back to BitmapImage on read.
        /// </summary>
        private object bitmapImage;
        public BitmapImage BitmapImage
        {
            get
            {
                if (bitmapImage == null)
                {
                    // When no image is set, each read builds a new image from the packaged TV.png
                    // resource.
                    return new BitmapImage(new Uri("pack://application:,,,/Assets/TV.png"));
                }
                else
                {
                    return (BitmapImage)bitmapImage;
                }
            }
            set
            {
                bitmapImage = value;
                OnPropertyChanged();
            }
        }
    }
}
