/*
 * Provides a title bar control whose look and channel search depend on two dependency properties.
 * Setting CurrentWindow replaces the DataContext with a new TitleBarViewModel. Setting
 * TitleBarMode toggles the search box and recolors a static brush that the constructor took from
 * the TitleBar.Background resource. Typing filters the cached playlist, without category 15, by a
 * normalized name match into the view model's SearchSource. Choosing a suggestion walks from the
 * view model's window to the player page's playlist, then selects that channel and scrolls to it.
 */
using TelvoZo.V4;
using ModernWpf;
using ModernWpf.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelvoZo.Components
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : UserControl
    {

        /// <summary>
        /// Its change callback rebuilds the control's view model, so each new CurrentWindow value
        /// gets a fresh TitleBarViewModel.
        /// </summary>
        public static readonly DependencyProperty CurrentWindowProperty = DependencyProperty.Register(
            nameof(CurrentWindow),
            typeof(ECurrentWindow),
            typeof(TitleBar),
            new PropertyMetadata(OnCurrentWindowChanged)
            );

        public ECurrentWindow CurrentWindow
        {
            get { return (ECurrentWindow)GetValue(CurrentWindowProperty); }
            set { SetValue(CurrentWindowProperty, value); }
        }

        private static void OnCurrentWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TitleBar titleBar = (TitleBar)d;
            ECurrentWindow newValue = (ECurrentWindow)e.NewValue;
            titleBar.CurrentWindow = newValue;
            // Any state in the previous view model, such as its SearchSource, is dropped. The
            // TitleBarViewModel field is re-pointed so the search handlers use the new instance.
            titleBar.DataContext = new TitleBarViewModel(titleBar.CurrentWindow);
            titleBar.TitleBarViewModel = titleBar.DataContext as TitleBarViewModel;
        }

        /// <summary>
        /// Its change callback sets search-box visibility and the shared background brush for each
        /// mode.
        /// </summary>
        public static readonly DependencyProperty TitleBarModeProperty = DependencyProperty.Register(
            nameof(TitleBarMode),
            typeof(ETitleBarMode),
            typeof(TitleBar),
            new PropertyMetadata(OnTitleBarModeChanged)
            );

        public ETitleBarMode TitleBarMode
        {
            get { return (ETitleBarMode)GetValue(TitleBarModeProperty); }
            set { SetValue(TitleBarModeProperty, value); }
        }

        private static void OnTitleBarModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TitleBar titleBar = (TitleBar)d;
            ETitleBarMode value = (ETitleBarMode)e.NewValue;

            // Of the five handled modes only Player shows the search box. Any other enum value
            // leaves visibility and the brush untouched.
            if (value == ETitleBarMode.PlayerFullScreen)
            {
                titleBar.AutoSuggestFindChannel.Visibility = Visibility.Hidden;
                TitleBarBackgroundColor.Color = Colors.Black;
                TitleBarBackgroundColor.Opacity = 0.4;
                return;
            }
            if (value == ETitleBarMode.Native)
            {
                titleBar.AutoSuggestFindChannel.Visibility = Visibility.Hidden;
                // With opacity 0 the brush draws nothing, whatever its color.
                TitleBarBackgroundColor.Color = (Color)ColorConverter.ConvertFromString("#0C000000");
                TitleBarBackgroundColor.Opacity = 0;
                return;
            }
            if (value == ETitleBarMode.Player)
            {
                titleBar.AutoSuggestFindChannel.Visibility = Visibility.Visible;
                TitleBarBackgroundColor.Color = (Color)ColorConverter.ConvertFromString("#0E0F0F");
                TitleBarBackgroundColor.Opacity = 1;
                return;
            }
            if (value == ETitleBarMode.Transparent)
            {
                titleBar.AutoSuggestFindChannel.Visibility = Visibility.Hidden;
                TitleBarBackgroundColor.Color = (Color)ColorConverter.ConvertFromString("#000000");
                TitleBarBackgroundColor.Opacity = 0.9;
                return;
            }
            if (value == ETitleBarMode.ErrorStream)
            {
                titleBar.AutoSuggestFindChannel.Visibility = Visibility.Hidden;
                TitleBarBackgroundColor.Color = (Color)ColorConverter.ConvertFromString("#1E1F21");
                TitleBarBackgroundColor.Opacity = 1;
            }
        }

        public DispatcherTimer FastInputSearchTimer;
        public TitleBarViewModel TitleBarViewModel;
        /// <summary>
        /// Because this field is static, it holds the brush fetched by the most recently
        /// constructed TitleBar, and a mode change on any instance recolors that one brush.
        /// </summary>
        public static SolidColorBrush TitleBarBackgroundColor;

        // словарь замены букв
        private readonly Dictionary<char, char> SYMBOLS = new Dictionary<char, char>
        {
            {'ҳ', 'х'},
            {'ҷ', 'ч'},
            {'ă', 'а'},
        };

        public TitleBar()
        {
            InitializeComponent();
            // Built from CurrentWindow as it stands now. A later CurrentWindow assignment replaces
            // it through OnCurrentWindowChanged.
            DataContext = new TitleBarViewModel(CurrentWindow);
            TitleBarViewModel = DataContext as TitleBarViewModel;

            TitleBarBackgroundColor = FindResource("TitleBar.Background") as SolidColorBrush;
            // Runs before markup assigns TitleBarMode, so it sees the property's default value.
            // Modes set later go through OnTitleBarModeChanged instead.
            if (TitleBarMode == ETitleBarMode.Native)
            {
                AutoSuggestFindChannel.Visibility = Visibility.Hidden;
                TitleBarBackgroundColor.Color = (Color)ColorConverter.ConvertFromString("#0E0F0F");
                TitleBarBackgroundColor.Opacity = 1;

            }
        }
      
        /// <summary>
        /// Jumps to the chosen channel only when the view model's window is a NavigationViewWindow
        /// whose current page is a MainPlayerViewModel. Otherwise it only clears the box.
        /// </summary>
        private void AutoSuggestBox_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // clear text
            sender.Text = string.Empty;

            // find source
            NavigationViewWindow navigationWindow = TitleBarViewModel.Window as NavigationViewWindow;
            if (navigationWindow != null)
            {
                // Assumes the window's DataContext is a NavigationViewWindowViewModel, because the
                // result is dereferenced without a check.
                NavigationViewWindowViewModel navigationViewVM = navigationWindow.DataContext as NavigationViewWindowViewModel;
                MainPlayerViewModel playerVM = navigationViewVM.CurrentVM as MainPlayerViewModel;
                if (playerVM != null)
                {
                    TvChannelsViewModel tvChannelsVM = playerVM.PlaylistVM;
                    // The metrics call comes before the same-channel check, so choosing the
                    // already selected channel is still recorded.
                    App.moduleAppMetrcia.ChannelSourceController("поиск");

                    // algorithm optimization
                    if (tvChannelsVM.ChannelsListViewSelectedItem == args.SelectedItem as Channel)
                        return;


                    // The early return above skips this when the chosen channel is already
                    // selected. Here the selection moves and the list scrolls so the channel is
                    // visible.
                    tvChannelsVM.ChannelsListViewSelectedItem = args.SelectedItem as Channel;
                    tvChannelsVM.ChannelsListView.ScrollIntoView(tvChannelsVM.ChannelsListViewSelectedItem);
                }

            }
        }

        /// <summary>
        /// AutoSuggestBox TextChanged event handler
        /// Fast find channel from playlist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Empty playlist return
            if (App.CachedPlayList == null)
                return;

            // Запрос в нижней регистре / Убрать пробелы в начале и конце
            string searchPattern = sender.Text.ToLower().Trim();

            // A query that is blank after trimming restores the full playlist minus category 15
            // and closes the suggestion list. Otherwise the filtered list replaces SearchSource
            // only when it differs item by item, so keystrokes that leave the matches unchanged do
            // not rebuild the bound collection.
            if (searchPattern.Length == 0 || string.IsNullOrEmpty(searchPattern))
            {
                //Порядок каналов в плейлисте /Нет трансляций/ (Не трогать /полностью)
                TitleBarViewModel.SearchSource = new ObservableCollection<Channel>(

                    App.CachedPlayList.channels
                                .Where(ch => ch.category != 15)
                                .ToList()

                    );

                sender.IsSuggestionListOpen = false;
            }
            else
            {
                // Порядок каналов в плейлисте /Нет трансляций/
                List<Channel> _channelsSearch = FilterChannelsByName(App.CachedPlayList.channels
                                                    .Where(ch => ch.category != 15)
                                                    .ToList()
                                                , searchPattern);


                // Если последовательность не совпадает, обновляем
                if (!TitleBarViewModel.SearchSource.SequenceEqual(_channelsSearch))
                    TitleBarViewModel.SearchSource = new ObservableCollection<Channel>(_channelsSearch);


            }
        }


        /// <summary>
        /// Matches by substring after normalizing both sides with CleanAndReplaceSymbols, and keeps
        /// playlist order. For example, the query "ч tv" becomes "чtv" and matches a channel named
        /// "Ҷ-TV 1", which normalizes to "чtv1". A query made only of punctuation normalizes to
        /// empty and yields an empty list, even though TextChanged treated it as non-empty.
        /// </summary>
        public List<Channel> FilterChannelsByName(List<Channel> channels, string name)
        {
            var result = new List<Channel>();

            // Очищаем и заменяем символы в входных данных
            var cleanedName = CleanAndReplaceSymbols(name);

            if (!string.IsNullOrEmpty(cleanedName))
            {
                // Фильтруем каналы по очищенному названию без учета регистра и без пробелов
                foreach (var channel in channels)
                {
                    // Each channel needs a non-null name_ru, since normalization calls ToLower on
                    // it.
                    var cleanedChannelName = CleanAndReplaceSymbols(channel.name_ru);

                    // Case already agrees here because both strings were lowercased.
                    if (cleanedChannelName.Contains(cleanedName))
                    {
                        result.Add(channel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lowercases the input and maps the few letters in SYMBOLS to their plain counterparts. It
        /// then drops everything except letters, digits and whitespace, and finally removes the
        /// whitespace too, so spacing and punctuation never affect a match.
        /// </summary>
        private string CleanAndReplaceSymbols(string input)
        {

            // Заменяем символы в строке и удаляем пробелы
            var cleaned = new string(input.ToLower()
                                           .Select(c => SYMBOLS.ContainsKey(c) ? SYMBOLS[c] : c) // Заменяем символы
                                           .Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)) // Удаляем все, кроме букв, цифр и пробелов
                                           .ToArray());

            // Удаляем пробелы из очищенной строки
            var cleanedWithoutSpaces = new string(cleaned.Where(c => !char.IsWhiteSpace(c)).ToArray());

            return cleanedWithoutSpaces;
        }

        private void AutoSuggestFindChannel_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SuggestionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
