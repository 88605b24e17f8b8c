/*
 * Builds a category-grouped view over the cached playlist channels, keeps its selected channel
 * matched to the window's current channel, and debounces channel switches. The constructor wires
 * the commands and starts InitPlaylist, which waits for App.CachedPlayList, builds the view, then
 * selects the current channel and its category group. The ListView handed to
 * ScrollToCurrentChannelAction is stored and reused for scrolling and by ReChangeChannel.
 * ChangeChannel and HandleChannel each restart a 400 ms timer, so only the last call in a burst
 * reaches HandleChannelsListViewSelection, after Mediascope data is stopped and metrics are
 * recorded.
 */
using TelvoZo.V4;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace TelvoZo.Components
{
    public class TvChannelsViewModel : BaseViewModel
    {
        private CollectionViewSource _channelscollectionViewSource;
        /// <summary>
        /// Holds the playlist channels grouped by their category property; the view's groups drive
        /// the category selection.
        /// </summary>
        public CollectionViewSource ChannelsCollectionViewSource
        {
            get { return _channelscollectionViewSource; }
            set
            {
                _channelscollectionViewSource = value;
                OnPropertyChanged("ChannelsCollectionViewSource");
            }
        }

        private Channel _channelsListViewSelectedItem;
        public Channel ChannelsListViewSelectedItem
        {
            get { return _channelsListViewSelectedItem; }
            set
            {
                _channelsListViewSelectedItem = value;
                OnPropertyChanged("ChannelsListViewSelectedItem");
            }
        }

        private CollectionViewGroup _categoriesListViewSelectedItemm;
        /// <summary>
        /// Set by SelectCurrentCategory to the group whose name matches the selected channel's
        /// category.
        /// </summary>
        public CollectionViewGroup CategoriesListViewSelectedItem
        {
            get { return _categoriesListViewSelectedItemm; }
            set
            {
                _categoriesListViewSelectedItemm = value;
                OnPropertyChanged("CategoriesListViewSelectedItem");
            }
        }
        public NavigationViewWindow navigationViewWindow;

        public TvChannelsViewModel()
        {
            navigationViewWindow = Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault() as NavigationViewWindow;
            ScrollToCurrentChannel = new RelayCommand(ScrollToCurrentChannelAction, (obj) => { return true; });
            ChangeCaterogry = new RelayCommand(ChangeCategoryAction, (obj) => { return true; });
            ChangeChannelCommand = new RelayCommand(ChangeChannel, (obj) => { return true; });
            // InitPlaylist is async void and not awaited, so construction returns before the view
            // may exist.
            InitPlaylist();
        }

        /// <summary>
        /// Reassigns Source on the existing view source, so InitPlaylist must already have built
        /// ChannelsCollectionViewSource; grouping is kept because only the source changes.
        /// </summary>
        public void UpdatePlaylist()
        {
            (Application.Current as App).UpdateChannelsTvProgrammAndFavorite();
            ChannelsCollectionViewSource.Source = App.CachedPlayList.channels;
            ChannelsListViewSelectedItem = navigationViewWindow.CurrentChannelV4;

            // ChannelsListView is set only once ScrollToCurrentChannelAction has run; before that
            // the scroll is skipped.
            if (ChannelsListView != null)
            {
                ChannelsListView.ScrollIntoView(ChannelsListViewSelectedItem);
            }

            SelectCurrentCategory();
        }

        public async void InitPlaylist()
        {
            // Retries every 100 ms with no limit until the playlist is cached, then runs once past
            // this check.
            if (App.CachedPlayList == null)
            {
                await Task.Delay(100);
                InitPlaylist();
                return;
            }
            App.notificationService.HideDialog();

            ChannelsCollectionViewSource = InitChannelsCollectionViewSource();
            ChannelsListViewSelectedItem = navigationViewWindow.CurrentChannelV4;
            // A current channel with no current programme is swapped for the playlist entry with
            // the same our_id, which is then selected; it is kept when none matches.
            if (navigationViewWindow.CurrentChannelV4.current == null)
            {
                navigationViewWindow.CurrentChannelV4 = App.CachedPlayList.channels.Find(ch => ch.our_id == navigationViewWindow.CurrentChannelV4.our_id) ?? navigationViewWindow.CurrentChannelV4;
                ChannelsListViewSelectedItem = navigationViewWindow.CurrentChannelV4;
            }
            if (ChannelsListView != null)
            {
                ChannelsListView.ScrollIntoView(ChannelsListViewSelectedItem);
            }
            SelectCurrentCategory();
        }

        /// <summary>
        /// Same steps as InitPlaylist with the favorite-action builder; while the playlist is
        /// missing, the retry calls InitPlaylist, so a delayed call completes through the normal
        /// builder.
        /// </summary>
        public async void InitPlaylistForFavoriteAction()
        {
            if (App.CachedPlayList == null)
            {
                await Task.Delay(100);
                InitPlaylist();
                return;
            }
            App.notificationService.HideDialog();

            ChannelsCollectionViewSource = InitChannelsCollectionViewSourceForFavoriteAction();
            ChannelsListViewSelectedItem = navigationViewWindow.CurrentChannelV4;
            if (navigationViewWindow.CurrentChannelV4.current == null)
            {
                navigationViewWindow.CurrentChannelV4 = App.CachedPlayList.channels.Find(ch => ch.our_id == navigationViewWindow.CurrentChannelV4.our_id) ?? navigationViewWindow.CurrentChannelV4;
                ChannelsListViewSelectedItem = navigationViewWindow.CurrentChannelV4;
            }
            if (ChannelsListView != null)
            {
                ChannelsListView.ScrollIntoView(ChannelsListViewSelectedItem);
            }

            SelectCurrentCategory();
        }

        /// <summary>
        /// Refreshes channels, programmes and favorites in the app first, then groups the cached
        /// list by the "category" property path.
        /// </summary>
        private CollectionViewSource InitChannelsCollectionViewSourceForFavoriteAction()
        {
            (Application.Current as App).UpdateChannelsTvProgrammAndFavorite();
            List<Channel> channels = App.CachedPlayList.channels;
            CollectionViewSource collectionViewSource = new CollectionViewSource { Source = channels };
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("category");
            collectionViewSource.GroupDescriptions.Add(groupDescription);
            return collectionViewSource;
        }

        /// <summary>
        /// Compares group names and the selected channel's category as strings; the loop has no
        /// break, so the last matching group wins. With no view, no selection or no match, the
        /// previous category selection stays.
        /// </summary>
        private void SelectCurrentCategory()
        {
            if (ChannelsCollectionViewSource != null)
            {
                foreach (var i in (ChannelsCollectionViewSource.View.Groups))
                {
                    if (ChannelsListViewSelectedItem != null)
                    {
                        if (((CollectionViewGroup)i).Name.ToString() == ChannelsListViewSelectedItem.category.ToString())
                        {
                            CategoriesListViewSelectedItem = (CollectionViewGroup)i;
                        }
                    }
                }
            }
        }

        public RelayCommand ScrollToCurrentChannel { get; set; }
        public RelayCommand ChangeCaterogry { get; set; }

        /// <summary>
        /// Stores the ListView, then retries every 100 ms with no limit until it has items.
        /// Matching is by our_id, because list items need not be the same instances as
        /// CurrentChannelV4; with no match, nothing is selected or scrolled.
        /// </summary>
        private async void ScrollToCurrentChannelAction(object obj)
        {
            ListView listView = obj as ListView;
            if (listView != null)
            {
                ChannelsListView = listView;
                if (listView.Items.Count == 0)
                {
                    await Task.Delay(100);
                    ScrollToCurrentChannelAction(obj);
                    return;
                }
                Channel channel = listView.Items.Cast<Channel>().Where(ch => ch.our_id == navigationViewWindow.CurrentChannelV4.our_id).FirstOrDefault();
                if (channel != null)
                {
                    ChannelsListViewSelectedItem = channel;
                    listView.ScrollIntoView(ChannelsListViewSelectedItem);
                    SelectCurrentCategory();
                }
            }
        }

        #region List of channels

        #region Variables

        private RelayCommand _changeChannelCommand;

        /// <summary>
        /// Setter raises no change notification; the command is assigned once in the constructor.
        /// </summary>
        public RelayCommand ChangeChannelCommand
        {
            get { return _changeChannelCommand; }
            set { _changeChannelCommand = value; }
        }

        private int _channelsListViewSelectedIndex;
        public int ChannelsListViewSelectedIndex
        {
            get { return _channelsListViewSelectedIndex; }
            set
            {
                _channelsListViewSelectedIndex = value;
                OnPropertyChanged("ChannelsListViewSelectedIndex");
            }
        }

        /// <summary>
        /// Debounce timers, created on first use and reused; one serves list selection, the other
        /// HandleChannel.
        /// </summary>
        DispatcherTimer fastChannelsChangeTimer;

        DispatcherTimer fastChannelsFromSearchChangeTimer;

        public ListView ChannelsListView;
        #endregion

        /// <summary>
        /// If the selected category holds the selected channel, scrolls to that channel, otherwise
        /// to the group's first item. Needs a non-null ChannelsListViewSelectedItem; groups come
        /// from items, so Items[0] exists.
        /// </summary>
        private void ChangeCategoryAction(object obj)
        {
            ListView listView = obj as ListView;
            if (listView != null)
            {
                if (CategoriesListViewSelectedItem != null)
                {
                    if (CategoriesListViewSelectedItem.Name.ToString() == ChannelsListViewSelectedItem.category.ToString())
                    {
                        listView.ScrollIntoView(ChannelsListViewSelectedItem);
                    }
                    else
                    {
                        listView.ScrollIntoView(CategoriesListViewSelectedItem.Items[0] as Channel);
                    }
                }
            }
        }

        private CollectionViewSource InitChannelsCollectionViewSource()
        {
            (Application.Current as App).UpdateChannelsTvProgrammAndFavorite();
            List<Channel> channels = App.CachedPlayList.channels;
            CollectionViewSource collectionViewSource = new CollectionViewSource { Source = channels };
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("category");
            collectionViewSource.GroupDescriptions.Add(groupDescription);
            return collectionViewSource;
        }

        /// <summary>
        /// Example: calls at 0, 200 and 500 ms each restart the 400 ms timer, so one tick fires at
        /// 900 ms. The tick reads ChannelsListViewSelectedItem at that moment, not at call time.
        /// </summary>
        public void ChangeChannel(object obj = null)
        {
            ListView listView = obj as ListView;
            if (listView != null)
            {
                SelectCurrentCategory();
                listView.ScrollIntoView(CategoriesListViewSelectedItem);
            }


            if (fastChannelsChangeTimer == null)
            {
                fastChannelsChangeTimer = new DispatcherTimer();
                // The handler is attached only when the timer is created, so repeated calls never
                // stack handlers.
                fastChannelsChangeTimer.Tick += (sender, e) =>
                {
                    // Stopping first makes the repeating timer fire once per burst.
                    fastChannelsChangeTimer.Stop();
                    if (ChannelsListViewSelectedItem != null)
                    {
                        App.ChannelError = "";
                        // Selecting the channel already playing, by our_id, only clears the error.
                        if (navigationViewWindow.CurrentChannelV4.our_id != ChannelsListViewSelectedItem.our_id)
                        {
                            // Mediascope data for the old channel is stopped before switching.
                            navigationViewWindow.moduleMediascope.SendStopData(false);
                            if (navigationViewWindow.CurrentChannelV4 != null)
                            {
                                // PreviousChannel is filled only while empty, so an earlier value
                                // is kept.
                                if (App.moduleAppMetrcia.PreviousChannel == null)
                                {
                                    App.moduleAppMetrcia.PreviousChannel = navigationViewWindow.CurrentChannelV4;
                                }
                                navigationViewWindow.CurrentChannelV4.UpdateCurrentTvProgramm();
                            }

                            // The list source is recorded only when no source is set yet, so a
                            // source set elsewhere survives.
                            if (App.moduleAppMetrcia.ChannelSource == string.Empty)
                            {
                                App.moduleAppMetrcia.ChannelSourceController("список каналов");
                            }

                            navigationViewWindow.HandleChannelsListViewSelection(ChannelsListViewSelectedItem);

                        }

                    }
                };

                fastChannelsChangeTimer.Interval = TimeSpan.FromMilliseconds(400);
            }
            else
            {
                if (fastChannelsChangeTimer.IsEnabled)
                {
                    fastChannelsChangeTimer.Stop();
                }
            }
            fastChannelsChangeTimer.Start();
        }

        /// <summary>
        /// Same 400 ms debounce as ChangeChannel. The null and our_id checks use
        /// ChannelsListViewSelectedItem, while the channel handed over is the one stored in Tag.
        /// </summary>
        public void HandleChannel(Channel channel)
        {
            if (fastChannelsFromSearchChangeTimer == null)
            {
                fastChannelsFromSearchChangeTimer = new DispatcherTimer();
                fastChannelsFromSearchChangeTimer.Tick += (sender, e) =>
                {
                    fastChannelsFromSearchChangeTimer.Stop();
                    if (ChannelsListViewSelectedItem != null)
                    {
                        App.ChannelError = "";
                        if (navigationViewWindow.CurrentChannelV4.our_id != ChannelsListViewSelectedItem.our_id)
                        {
                            navigationViewWindow.moduleMediascope.SendStopData(false);
                            if (navigationViewWindow.CurrentChannelV4 != null)
                            {
                                if (App.moduleAppMetrcia.PreviousChannel == null)
                                {
                                    App.moduleAppMetrcia.PreviousChannel = navigationViewWindow.CurrentChannelV4;
                                }
                                navigationViewWindow.CurrentChannelV4.UpdateCurrentTvProgramm();
                            }
                            // Unlike ChangeChannel, the channel source is always overwritten.
                            App.moduleAppMetrcia.ChannelSourceController("список каналов");
                            navigationViewWindow.HandleChannelsListViewSelection((Channel)fastChannelsFromSearchChangeTimer.Tag);
                        }
                    }
                };

                fastChannelsFromSearchChangeTimer.Interval = TimeSpan.FromMilliseconds(400);
            }
            else
            {
                if (fastChannelsFromSearchChangeTimer.IsEnabled)
                {
                    fastChannelsFromSearchChangeTimer.Stop();
                }
            }
            // The Tick handler reads the channel of the latest call from Tag.
            fastChannelsFromSearchChangeTimer.Tag = channel;
            fastChannelsFromSearchChangeTimer.Start();
        }

        /// <summary>
        /// Switches at once, without the debounce, to the ListView item with the selected channel's
        /// our_id; needs ChannelsListView set, and First throws InvalidOperationException when no
        /// item matches.
        /// </summary>
        public void ReChangeChannel()
        {
            if (ChannelsListViewSelectedItem != null)
            {
                Channel channel = ChannelsListView.Items.Cast<Channel>().Where(ch => ch.our_id == ChannelsListViewSelectedItem.our_id).First();
                navigationViewWindow.HandleChannelsListViewSelection(channel);
            }
        }
        #endregion
    }
}
