/*
 * Runs a feedback dialog. It collects an optional e-mail, a message and problem check boxes, then
 * posts them as multipart form data with a block of device, settings, channel and subscription
 * details, and shows a timed thanks or error state. The constructor builds the HTTP client, texts
 * and commands, makes one check box per entry of SupportModel.Problems, starts a background load
 * of extra info, reads the current channel and resets the form. A send goes SecondaryButtonAction
 * → SendSupportTicket → RequestV4FeedBack → ShowFeedbackResult, which keeps the dialog's button
 * deferral until CloseDialog completes it. Check box events re-run validation and disable the
 * partner of two paired problems.
 */
using ChannelContainer = TelvoZo.V4.ChannelContainer;
using Hardware.Info;
using TelvoZo.Properties;
using TelvoZo.V4;
using ModernWpf.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DateTime = System.DateTime;
using CheckBox = System.Windows.Controls.CheckBox;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using TimeZoneInfo = System.TimeZoneInfo;

namespace TelvoZo
{
    /// <summary>
    /// View model for a ContentDialog whose secondary button sends the report. Its command receives
    /// the button's click args, and the handlers use their deferral to keep the dialog open while
    /// the request runs.
    /// </summary>
    public class SupportViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only when the ChannelContainer resource has a channel. When it stays null,
        /// GetCurrentChannelInfo writes no channel line at all.
        /// </summary>
        public ChannelStore channelStore;
        private string VersionApp;
        /// <summary>
        /// Filled by LoadAddtitionalInfoRequest. It stays null when offline, when the server sends
        /// no answer or when parsing throws first, and the location line is then left out of the
        /// report.
        /// </summary>
        private AdditionalInfo info;

        /// <summary>
        /// Grey brush from InitProperties. ResetUserEmail and ValidateUserMessage put it back after
        /// an error colour.
        /// </summary>
        private Brush DefaultBrush;
        private HttpClient httpClient;
        /// <summary>
        /// Holds "name id state", built once in InitChannelStore and reused by every report.
        /// </summary>
        private string CurrentChannelInfo;
        private bool _isSecondaryButtonEnabled;

        private Brush _userInputErrorForeground;
        private bool _isValidEmail;
        private Visibility _sendToDeveloperThanksVisibility = Visibility.Collapsed;
        /// <summary>
        /// default(Visibility) is Visible, so the main form shows even before ResetForm sets it.
        /// </summary>
        private Visibility _sendToDeveloperMainVisibility;
        /// <summary>
        /// The three opacities start at 0, matching their collapsed message.
        /// </summary>
        private double _sendToDeveloperThanksOpacity;
        private Visibility _sendToDeveloperErrorVisibility = Visibility.Collapsed;
        private double _sendToDeveloperErrorOpacity;
        private Visibility _sendToDeveloperEthernetErrorVisibility = Visibility.Collapsed;
        private double _sendToDeveloperEthernetErrorOpacity;
        /// <summary>
        /// Raises PropertyChanged only when the value really changes.
        /// </summary>
        public bool IsSecondaryButtonEnabled
        {
            get => _isSecondaryButtonEnabled;
            set
            {
                if (_isSecondaryButtonEnabled != value)
                {
                    _isSecondaryButtonEnabled = value;
                    OnPropertyChanged(nameof(IsSecondaryButtonEnabled));
                }
            }
        }

        private string _sendToDevTitle = string.Empty;
        public string SendToDevTitle
        {
            get => _sendToDevTitle;
            set
            {
                _sendToDevTitle = value;
                OnPropertyChanged(nameof(SendToDevTitle));
            }
        }

        private string _primaryButtonText = string.Empty;
        public string PrimaryButtonText
        {
            get => _primaryButtonText;
            set
            {
                _primaryButtonText = value;
                OnPropertyChanged(nameof(PrimaryButtonText));
            }
        }

        private string _secondaryButtonText = string.Empty;
        public string SecondaryButtonText
        {
            get => _secondaryButtonText;
            set
            {
                _secondaryButtonText = value;
                OnPropertyChanged(nameof(SecondaryButtonText));
            }
        }

        private string _closeButtonText = string.Empty;
        public string CloseButtonText
        {
            get => _closeButtonText;
            set
            {
                _closeButtonText = value;
                OnPropertyChanged(nameof(CloseButtonText));
            }
        }

        private string _userEmailPlaceholder = string.Empty;
        public string UserEmailPlaceholder
        {
            get => _userEmailPlaceholder;
            set
            {
                _userEmailPlaceholder = value;
                OnPropertyChanged(nameof(UserEmailPlaceholder));
            }
        }

        private string _userEmail = string.Empty;
        /// <summary>
        /// Every edit calls ResetUserEmail, so the red error state lasts only until the user types
        /// again.
        /// </summary>
        public string UserEmailText
        {
            get => _userEmail;
            set
            {
                _userEmail = value;
                ResetUserEmail();
                OnPropertyChanged(nameof(UserEmailText));
            }
        }
        /// <summary>
        /// Restores the normal look and marks the e-mail valid. Real validation runs only at send
        /// time in SendSupportTicket.
        /// </summary>
        private void ResetUserEmail()
        {
            UserEmailBrush = DefaultBrush;
            UserInputErrorVisibility = Visibility.Collapsed;
            IsValidEmail = true;
        }
        /// <summary>
        /// Backing property; it is null until InitProperties assigns the default brush.
        /// </summary>
        private Brush _userEmailBrush { get; set; }
        public Brush UserEmailBrush
        {
            get => _userEmailBrush;
            set
            {
                _userEmailBrush = value;
                OnPropertyChanged(nameof(UserEmailBrush));
            }
        }
        private string _userMessagePlaceholder = string.Empty;
        public string UserMessagePlaceholder
        {
            get => _userMessagePlaceholder;
            set
            {
                _userMessagePlaceholder = value;
                OnPropertyChanged(nameof(UserMessagePlaceholder));
            }
        }

        private string _userMessage = string.Empty;
        /// <summary>
        /// Runs ValidateUserMessage before notifying, so the send button follows each keystroke.
        /// </summary>
        public string UserMessageText
        {
            get => _userMessage;
            set
            {
                _userMessage = value;
                ValidateUserMessage();
                OnPropertyChanged(nameof(UserMessageText));
            }
        }
        /// <summary>
        /// Send is enabled when the message has non-whitespace text or at least one box is checked.
        /// For example, "   " with nothing checked disables it, and "   " with one box checked
        /// enables it.
        /// </summary>
        private void ValidateUserMessage()
        {
            UserMessageBrush = DefaultBrush;
            if (!string.IsNullOrWhiteSpace(UserMessageText) || CheckBoxCollection.Where(ch => ch.IsChecked == true).Any())
            {
                IsSecondaryButtonEnabled = true;
            }
            else
            {
                IsSecondaryButtonEnabled = false;
            }
        }


        private Brush _userMessageBrush { get; set; }
        public Brush UserMessageBrush
        {
            get => _userMessageBrush;
            set
            {
                _userMessageBrush = value;
                OnPropertyChanged(nameof(UserMessageBrush));
            }
        }

        private Visibility _userInputErrorVisibility = Visibility.Collapsed;
        public Visibility UserInputErrorVisibility
        {
            get => _userInputErrorVisibility;
            set
            {
                _userInputErrorVisibility = value;
                OnPropertyChanged(nameof(UserInputErrorVisibility));
            }
        }

        public Brush UserInputErrorForeground
        {
            get => _userInputErrorForeground;
            set
            {
                _userInputErrorForeground = value;
                OnPropertyChanged(nameof(UserInputErrorForeground));
            }
        }

        private string _userInputError = string.Empty;
        public string UserInputErrorText
        {
            get => _userInputError;
            set
            {
                _userInputError = value;
                OnPropertyChanged(nameof(UserInputErrorText));
            }
        }
        public RelayCommand SecondaryButtonCommand { get; set; }

        public RelayCommand ExitCommand { get; set; }
        /// <summary>
        /// One box per problem, with the problem object as Content. Its ToString is matched against
        /// the constants in CheckBox_Checked and written into the report.
        /// </summary>
        public ObservableCollection<CheckBox> CheckBoxCollection { get; set; } = new ObservableCollection<CheckBox>();

        /// <summary>
        /// Starts Visible and is exposed through VerticalScrollBarVisibility.
        /// </summary>
        private ScrollBarVisibility _VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
        /// <summary>
        /// The order matters. InitProperties sets DefaultBrush and VersionApp before anything reads
        /// them, and InitCheckBoxes must fill the collection before ResetForm unchecks and
        /// validates it. InitInfo starts a load that is not awaited, so the constructor returns
        /// before info exists.
        /// </summary>
        public SupportViewModel()
        {
            InitHttpClient();
            InitProperties();
            InitCheckBoxes();
            InitInfo();
            InitChannelStore();
            ResetForm();
        }
        /// <summary>
        /// The agent header is always added. The token header is added only when the saved token is
        /// non-blank.
        /// </summary>
        private void InitHttpClient()
        {
            httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-LHD-Agent", Utils.GetXLHDAgent());
            if (!string.IsNullOrWhiteSpace(Settings.Default.Xtoken))
            {
                httpClient.DefaultRequestHeaders.Add("X-token", Settings.Default.Xtoken);
            }
        }
        private void InitInfo()
        {
            LoadAddtitionalInfo();
        }
        /// <summary>
        /// Public, so the view can call it again later. With no channel it returns early and leaves
        /// channelStore and CurrentChannelInfo as they were. The third part is the archive word
        /// when the TV programme is an archive, otherwise the online word.
        /// </summary>
        public void InitChannelStore()
        {
            var channelContainer = ((ChannelContainer)Application.Current.Resources["ChannelContainer"]);
            if (channelContainer.Channel == null)
            {
                return;
            }
            channelStore = Singleton<ChannelStore>.Instance;
            CurrentChannelInfo = string.Format("{0} {1} {2}"
                , channelStore.ChannelName
                , channelStore.ChannelID
                , channelStore.ChannelTvProgramm != null && channelStore.ChannelTvProgramm.IsArchive ? "архив" : "онлайн");
        }
        private void InitProperties()
        {
            DefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#999999"));
            // If the version is null, the ?. gives null and the concatenation treats it as empty,
            // leaving only the store suffix or nothing.
            VersionApp = Assembly.GetExecutingAssembly().GetName().Version?.ToString() + (Settings.Default.IsStoreVersion ? "(windows store)" : "");
            SendToDevTitle = "Сообщить о проблеме";
            CloseButtonText = "Отмена";
            IsSecondaryButtonEnabled = false;
            SecondaryButtonText = "Отправить";
            UserEmailPlaceholder = "Введите e-mail";
            // Setting this runs ResetUserEmail, which reads DefaultBrush, so it must come after
            // the brush is created.
            UserEmailText = Settings.Default.UserEmail;
            UserEmailBrush = DefaultBrush;
            UserInputErrorText = "Введите корректный e-mail";
            UserInputErrorVisibility = Visibility.Collapsed;
            UserInputErrorForeground = new SolidColorBrush(Colors.Red);
            UserMessagePlaceholder = "Опишите вашу проблему или оставьте пожелание";
            // Both commands can always execute. Whether send is usable is driven through the
            // IsSecondaryButtonEnabled binding instead.
            SecondaryButtonCommand = new RelayCommand(SecondaryButtonAction, (o) =>
            {
                return true;
            });
            ExitCommand = new RelayCommand(Exit, (o) =>
            {
                return true;
            });
            IsValidEmail = true;
        }
        /// <summary>
        /// Hides the dialog only when the parameter is a ContentDialog; other values do nothing.
        /// </summary>
        private void Exit(object obj)
        {
            if (obj is ContentDialog dialog)
            {
                dialog.Hide();
            }
        }
        /// <summary>
        /// Checked and Unchecked share one handler, so unchecking also revalidates and re-enables
        /// the paired box.
        /// </summary>
        private void InitCheckBoxes()
        {
            foreach (var problem in Singleton<SupportModel>.Instance.Problems)
            {
                var _checkBox = new CheckBox
                {
                    Content = problem
                };
                _checkBox.Unchecked += CheckBox_Checked;
                _checkBox.Checked += CheckBox_Checked;

                CheckBoxCollection.Add(_checkBox);
            }
        }
        /// <summary>
        /// Ignores parameters that are not button click args.
        /// </summary>
        public void SecondaryButtonAction(object obj)
        {
            if (obj is ContentDialogButtonClickEventArgs args)
            {
                SendSupportTicket(args);
            }
        }

        public bool IsValidEmail
        {
            get => _isValidEmail;
            set
            {
                _isValidEmail = value;
                OnPropertyChanged(nameof(IsValidEmail));
            }
        }

        /// <summary>
        /// An empty e-mail is allowed; only a non-empty one must pass IsValidEmailAddress. With an
        /// invalid address the field turns red, nothing is sent and the dialog stays open.
        /// </summary>
        private async void SendSupportTicket(ContentDialogButtonClickEventArgs args)
        {
            // The deferral keeps the dialog from closing. With an invalid e-mail it is completed
            // at once with Cancel set. The valid paths shown pass it on to ShowFeedbackResult,
            // which completes it after a delay.
            var deferral = args.GetDeferral();
            bool isInvalidEmail = false;
            if (UserEmailText.Length > 0 && !Utils.IsValidEmailAddress(UserEmailText))
            {
                isInvalidEmail = true;
                IsValidEmail = false;
                UnCorrectEmailAction();
                // The dialog stays open for the address to be corrected.
                args.Cancel = true;
                deferral.Complete();
            }
            if (!isInvalidEmail)
            {
                // Turning send off here stops a second click while this request is pending.
                // ResetForm later leaves it off until the form is valid again.
                IsSecondaryButtonEnabled = false;

                if (!Utils.IsInternetAvailable)
                {
                    ShowFeedbackResult(EFeedbackType.EthernetError, deferral);
                    return;
                }

                // Three fields: value carries the app version, email carries the typed address
                // (possibly empty) and comment is added next.
                Dictionary<string, string> PostData = new Dictionary<string, string>
            {
                { "value", $"windows версия {VersionApp}" },
                { "email", UserEmailText }
            };
                // Empty when nothing is checked, because joining an empty list gives "".
                string content = string.Join("\n", GetContentFromCheckBoxes());
                // The comment is a space, the problem lines, then "\nСообщение: " and the message,
                // then the diagnostic block. For example, boxes A and B with message "hi" give "
                // Проблема:A\nПроблема:B\nСообщение: hi" followed by GetCurrentChannelInfo's text.
                PostData.Add("comment", " " + content + "\nСообщение: " + UserMessageText + GetCurrentChannelInfo());
                // Each entry becomes a string part named by its key. The form content is disposed
                // only after the request has been awaited.
                using (MultipartFormDataContent Content = new MultipartFormDataContent())
                {
                    foreach (var data in PostData)
                    {
                        Content.Add(new StringContent(data.Value), data.Key);
                    }
                    await RequestV4FeedBack(httpClient, Content, deferral);
                }
            }
        }
        /// <summary>
        /// Every failure after the request starts shows the error message: no answer, and a body
        /// that won't parse or that parses to null.
        /// </summary>
        private async Task RequestV4FeedBack(HttpClient httpClient, HttpContent content, ContentDialogButtonClickDeferral deferral)
        {
            // The checked boxes are captured before the request, so the metrics call reports what
            // was sent.
            try
            {
                //get checkBox info             
                var list_check = CheckBoxCollection.Where(x => x.IsChecked == true).ToArray();

                //request send info
                object response = await App.appRequest.requestFeedBack.PerformRequestFeedBack(content);

                //check response
                if (response == null)
                {
                    ShowFeedbackResult(EFeedbackType.Error, deferral);
                    return;
                }

                // A body that parses to null makes the json.success read below throw, and the
                // catch turns that into the error message.
                ForgotPasswordResponse json = JsonConvert.DeserializeObject<ForgotPasswordResponse>(response.ToString());

                // Both metrics calls run for any answer that parses, before the success flag is
                // looked at.
                App.moduleAppMetrcia.SendFuncPlayer("сообщить о проблеме", "отправить");

                //send checkBox info
                App.moduleAppMetrcia.SendSupportTicket(list_check);

                // The server's success flag alone chooses between the thanks and the error
                // message.
                if (json.success)
                {
                    ShowFeedbackResult(EFeedbackType.Success, deferral);
                }
                else
                {
                    ShowFeedbackResult(EFeedbackType.Error, deferral);
                }
            }
            catch (Exception)
            {
                ShowFeedbackResult(EFeedbackType.Error, deferral);
            }
        }
        /// <summary>
        /// Gives one "Проблема:" line per checked box, in collection order. For example, checked A
        /// and C give ["Проблема:A", "Проблема:C"], and no checked boxes give an empty list.
        /// </summary>
        private List<string> GetContentFromCheckBoxes()
        {
            List<string> checkBoxValue = new List<string>();
            List<object> selectedCheckBoxContent = CheckBoxCollection.Where(d => d.IsChecked.HasValue && (bool)d.IsChecked).Select(d => d.Content).ToList();
            for (int i = 0; i < selectedCheckBoxContent.Count(); i++)
            {
                checkBoxValue.Add("Проблема:" + selectedCheckBoxContent[i].ToString());
            }
            return checkBoxValue;
        }
        /// <summary>
        /// Builds the diagnostic block appended to the comment. The channel part depends on two
        /// checks: no store gives nothing, a store without a current channel gives a bare newline,
        /// and otherwise the cached CurrentChannelInfo line is written.
        /// </summary>
        private string GetCurrentChannelInfo()
        {
            string result = string.Empty;
            if (channelStore != null)
            {
                result = channelStore.CurrentChannel != null ? "Канал: " + CurrentChannelInfo + "\n" : "\n";
            }
            // The login comes from the saved setting, not from the address typed into the form.
            if (!string.IsNullOrEmpty(Settings.Default.UserEmail))
            {
                result = result + "Логин: " + Settings.Default.UserEmail + "\n";
            }
            var appVersion = "Лайм HD TV - " + VersionApp;
            var newLine = "\n";
            var userAgent = Utils.GetXLHDAgent();
            var machineName = Environment.MachineName;
            var timeType = Settings.Default.UseLocalTime ? "*местное*" : "*московское*";
            var sleepMode = Settings.Default.SleepTimerSwitch ? "вкл" : "выкл";
            var timeZone = Settings.Default.TimeZone;
            result = result + "Версия приложения: " + appVersion + newLine;
            result = result + "User Agent: " + userAgent + newLine;
            result = result + "Устройство: " + machineName + newLine;
            // Writes the weekday, the local date and time in the current culture's format, and the
            // local time zone's display name.
            result = result + "Дата на устройстве: " + string.Format("{0} {1} {2}{3}",
                DateTime.Now.DayOfWeek,
                DateTime.Now,
                TimeZoneInfo.Local.DisplayName,
                newLine
                ); ;
            result = result + "Время: " + timeType + newLine;
            result = result + "Таймер сна: " + sleepMode + newLine;
            result += string.Format("Таймзона: {0}{1}", timeZone, newLine);
            //IP and location
            if (info != null)
            {
                // Only the country from the additional info goes into the report.
                result = result + "Местоположение: " + info.COUNTRY + newLine;
            }
            //Packs
            if (App.PacksFromSub == null)
            {
                // This branch ends its line with a newline. The pack branch does not, so the
                // region line below starts with its own newline.
                result = result + "Подписки: нету" + newLine;
            }
            else
            {
                // Each pack name is followed by " , ", leaving a trailing separator. For example,
                // packs X and Y give "Подписки: X , Y , ".
                var packstStr = "Подписки: ";
                foreach (Pack pack in App.PacksFromSub.data)
                {
                    packstStr = packstStr + pack.name_ru + " , ";
                }
                result += packstStr;
            }

            // Code 0 is used whenever the saved region is zero or negative, and the lookup below
            // then searches for code 0.
            int regionCode = 0;
            string regionName = string.Empty;
            if (Settings.Default.Region > 0)
            {
                regionCode = Settings.Default.Region;
            }
            //Region
            regionName = App.Config.regions.Where(reg => reg.code.Equals(regionCode)).Select(reg => reg.name).FirstOrDefault();
            // FirstOrDefault gives null when no region has the code, which selects the not-chosen
            // text.
            if (regionName != null)
            {
                result = result + newLine + "Регион: " + regionName + newLine;
            }
            else
            {
                result = result + newLine + "Регион: Не выбран" + newLine;
            }
            return result;
        }
        private void UnCorrectEmailAction()
        {
            // Alpha 100 of 255 makes a translucent red field, unlike the solid red error text.
            UserEmailBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
            UserInputErrorText = "Введите корректный e-mail";
            UserInputErrorVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Fire-and-forget: the request is skipped once info is loaded, and callers cannot await or
        /// observe its failures.
        /// </summary>
        public async void LoadAddtitionalInfo()
        {
            if (info == null)
            {
                await LoadAddtitionalInfoRequest();
            }
        }
        /// <summary>
        /// Any exception from the request, the parse or the hardware reads is swallowed. If the
        /// failure comes after info is assigned, info stays set but only partly filled.
        /// </summary>
        public async Task LoadAddtitionalInfoRequest()
        {
            if (!Utils.IsInternetAvailable)
            {
                return;
            }
            try
            {
                object response = await App.appRequest.requestInfo.PerformRequestInfo();
                if (response == null)
                    return;

                info = JsonConvert.DeserializeObject<AdditionalInfo>(response.ToString());
                SetAdditionalInfoInControls();
                SetHardwareInfo();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Overwrites three fields of the parsed object with local values. If the body parsed to
        /// null this throws, and the caller's catch ends the load.
        /// </summary>
        private void SetAdditionalInfoInControls()
        {
            info.APP_VERSION = "Лайм HD TV - " + VersionApp;
            info.OS_VERSION = Utils.GetOSInfo();
            info.CHANNEL_ERROR = App.ChannelError;
        }
        /// <summary>
        /// Appends text for each device to the CPU, MOTHERBOARD, RAM and GPU fields, with
        /// "---------\n" between entries and none after the last, decided through IndexOf. For
        /// example, two CPUs give text1, the separator, then text2. Because it appends with +=, it
        /// relies on being called once per load.
        /// </summary>
        private void SetHardwareInfo()
        {
            IHardwareInfo hardwareInfo = App.hardwareInfo;
            string newLine = Environment.NewLine;
            foreach (CPU CPU in hardwareInfo.CpuList)
            {
                // Each string.Format gives label, space, value, space, line break. Lines inside an
                // entry end with Environment.NewLine, while the separator ends with "\n".
                string cpuText = "Name:  " + CPU.Name + " " + newLine + string.Format("{0} {1} {2}", "CurrentClockSpeed: ", CPU.CurrentClockSpeed, newLine) + string.Format("{0} {1} {2}", "PercentProcessorTime: ", CPU.PercentProcessorTime, newLine);
                info.CPU += (cpuText + ((hardwareInfo.CpuList.IndexOf(CPU) < hardwareInfo.CpuList.Count - 1) ? "---------\n" : ""));
            }
            foreach (Motherboard Motherboard in hardwareInfo.MotherboardList)
            {
                info.MOTHERBOARD += (Motherboard?.ToString() + ((hardwareInfo.MotherboardList.IndexOf(Motherboard) < hardwareInfo.MotherboardList.Count - 1) ? "---------\n" : ""));
            }
            foreach (Memory Memory in hardwareInfo.MemoryList)
            {
                string memoryText = string.Format("{0} {1} {2}", "Capacity: ", Memory.Capacity, newLine) + string.Format("{0} {1} {2}", "Speed: ", Memory.Speed, newLine);
                info.RAM += (memoryText + ((hardwareInfo.MemoryList.IndexOf(Memory) < hardwareInfo.MemoryList.Count - 1) ? "---------\n" : ""));
            }
            foreach (VideoController VideoController in hardwareInfo.VideoControllerList)
            {
                string gpuText = string.Format("{0} {1} {2}", "CurrentHorizontalResolution: ", VideoController.CurrentHorizontalResolution, newLine) + string.Format("{0} {1} {2}", "CurrentVerticalResolution: ", VideoController.CurrentVerticalResolution, newLine) + "Manufacturer:  " + VideoController.Manufacturer + " " + newLine + "Name:  " + VideoController.Name + " " + newLine + "VideoModeDescription:  " + VideoController.VideoModeDescription + " " + newLine + "VideoProcessor:  " + VideoController.VideoProcessor + " " + newLine;
                info.GPU += (gpuText + ((hardwareInfo.VideoControllerList.IndexOf(VideoController) < hardwareInfo.VideoControllerList.Count - 1) ? "---------\n" : ""));
            }
        }
        /// <summary>
        /// Async void, so senders do not wait for it. It clears the form, shows the message for
        /// this result, lets CloseDialog release the dialog, then resets the form and hides the
        /// message again. The reset happens after the release, so the restored form is not shown
        /// while the message is.
        /// </summary>
        private async void ShowFeedbackResult(EFeedbackType feedbackType, ContentDialogButtonClickDeferral deferral)
        {
            ClearForm();
            switch (feedbackType)
            {
                case EFeedbackType.Success:
                    SetSendToDeveloperThanksVisibility(true);
                    break;
                case EFeedbackType.Error:
                    SetSendToDeveloperErrorVisibility(true);
                    break;
                case EFeedbackType.EthernetError:
                    SetSendToDeveloperEthernetErrorVisibility(true);
                    break;
                default:
                    break;
            }
            await CloseDialog(deferral);
            ResetForm();
            switch (feedbackType)
            {
                case EFeedbackType.Success:
                    SetSendToDeveloperThanksVisibility(false);
                    break;
                case EFeedbackType.Error:
                    SetSendToDeveloperErrorVisibility(false);
                    break;
                case EFeedbackType.EthernetError:
                    SetSendToDeveloperEthernetErrorVisibility(false);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Three seconds in all: the message stays 2 s, the deferral completes so the dialog may
        /// close, then a further 1 s passes before the caller resets the form.
        /// </summary>
        private async Task CloseDialog(ContentDialogButtonClickDeferral deferral)
        {
            await Task.Delay(2000);
            deferral.Complete();
            await Task.Delay(1000);
        }
        /// <summary>
        /// Opacity and visibility are set as a pair, 1 with Visible and 0 with Collapsed. The two
        /// methods below do the same for their own message.
        /// </summary>
        private void SetSendToDeveloperThanksVisibility(bool isVisible)
        {
            SendToDeveloperThanksOpacity = isVisible ? 1 : 0;
            SendToDeveloperThanksVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;


        }
        private void SetSendToDeveloperEthernetErrorVisibility(bool isVisible)
        {
            SendToDeveloperEthernetErrorOpacity = isVisible ? 1 : 0;
            SendToDeveloperEthernetErrorVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        private void SetSendToDeveloperErrorVisibility(bool isVisible)
        {
            SendToDeveloperErrorOpacity = isVisible ? 1 : 0;
            SendToDeveloperErrorVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Nulls the title and button texts and collapses the form, so only the result message
        /// remains. ContentDialog shows no button whose text is empty.
        /// </summary>
        private void ClearForm()
        {
            SendToDevTitle = null;
            CloseButtonText = null;
            SecondaryButtonText = null;
            SendToDeveloperMainVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Public so the view can restore the dialog. Setting UserEmailText clears any e-mail
        /// error, setting UserMessageText revalidates, and each box that is unchecked fires
        /// Unchecked, which re-enables its partner. With everything cleared, send ends up disabled.
        /// </summary>
        public void ResetForm()
        {
            SendToDevTitle = "Сообщить о проблеме";
            CloseButtonText = "Отмена";
            SecondaryButtonText = "Отправить";
            IsSecondaryButtonEnabled = false;
            UserEmailText = Settings.Default.UserEmail;
            UserMessageText = string.Empty;
            foreach (CheckBox checkBox in CheckBoxCollection.Where(ch => ch.IsChecked == true))
            {
                checkBox.IsChecked = false;
            }
            SendToDeveloperMainVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Handles both Checked and Unchecked. It revalidates first, then, for the
        /// translationError/epgNotAvailable pair and the streamFreezes/blackScreen pair, disables
        /// the partner while this box is checked. For example, checking blackScreen disables
        /// streamFreezes, and unchecking it enables streamFreezes again.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ValidateUserMessage();
            var _checkBox = sender as System.Windows.Controls.CheckBox;
            const string translationError = "Телепрограмма не совпадает с трансляцией";
            const string epgNotAvailable = "Телепрограмма отсутствует";
            const string streamFreezes = "Зависает трансляция канала";
            const string blackScreen = "Черный экран";
            var Content = _checkBox.Content.ToString();
            if (Content == translationError || Content == epgNotAvailable)
            {
                UpdateConflictingCheckboxes(_checkBox, translationError, epgNotAvailable);

            }
            else if (Content == streamFreezes || Content == blackScreen)
            {
                UpdateConflictingCheckboxes(_checkBox, streamFreezes, blackScreen);
            }
        }
        /// <summary>
        /// Finds the partner by its Content text. First throws if no box has that text, so both
        /// labels of a pair must be among SupportModel.Problems.
        /// </summary>
        private void UpdateConflictingCheckboxes(CheckBox checkBox, string firstOption, string secondOption)
        {
            var checkBoxContent = checkBox.Content.ToString();
            var correctCheckbox = CheckBoxCollection.Where(x => x.Content.ToString() ==
                                                                (checkBoxContent.Equals(firstOption)
                                                                    ? secondOption
                                                                    : firstOption)).First();
            // The partner is enabled exactly when this box is unchecked. The boxes are created
            // without three-state, so IsChecked is true or false inside these events.
            correctCheckbox.IsEnabled = !(bool)checkBox.IsChecked;
        }
        /// <summary>
        /// Looks only at the check boxes and ignores the message text, unlike ValidateUserMessage.
        /// </summary>
        private void UpdateSecondaryButtonState()
        {
            if (CheckBoxCollection.Where(ch => ch.IsChecked == true).Any())
            {
                IsSecondaryButtonEnabled = true;
            }
            else
            {
                IsSecondaryButtonEnabled = false;
            }
        }
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => _VerticalScrollBarVisibility;
            set
            {
                _VerticalScrollBarVisibility = value;
                OnPropertyChanged(nameof(VerticalScrollBarVisibility));
            }
        }
        /// <summary>
        /// ClearForm collapses the main form and ResetForm shows it again.
        /// </summary>
        public Visibility SendToDeveloperMainVisibility
        {
            get => _sendToDeveloperMainVisibility;
            set
            {
                _sendToDeveloperMainVisibility = value;
                OnPropertyChanged(nameof(SendToDeveloperMainVisibility));
            }
        }
        /// <summary>
        /// Shown only for a successful send, together with SendToDeveloperThanksOpacity.
        /// </summary>
        public Visibility SendToDeveloperThanksVisibility
        {
            get => _sendToDeveloperThanksVisibility;
            set
            {
                _sendToDeveloperThanksVisibility = value;
                OnPropertyChanged(nameof(SendToDeveloperThanksVisibility));
            }
        }
        public double SendToDeveloperThanksOpacity
        {
            get => _sendToDeveloperThanksOpacity;
            set
            {
                _sendToDeveloperThanksOpacity = value;
                OnPropertyChanged(nameof(SendToDeveloperThanksOpacity));
            }
        }
        /// <summary>
        /// Shown after no answer, a bad body, a false success flag or an exception.
        /// </summary>
        public Visibility SendToDeveloperErrorVisibility
        {
            get => _sendToDeveloperErrorVisibility;
            set
            {
                _sendToDeveloperErrorVisibility = value;
                OnPropertyChanged(nameof(SendToDeveloperErrorVisibility));
            }
        }
        public double SendToDeveloperErrorOpacity
        {
            get => _sendToDeveloperErrorOpacity;
            set
            {
                _sendToDeveloperErrorOpacity = value;
                OnPropertyChanged(nameof(SendToDeveloperErrorOpacity));
            }
        }
        /// <summary>
        /// Shown when Utils.IsInternetAvailable was false at send time, before any request is made.
        /// </summary>
        public Visibility SendToDeveloperEthernetErrorVisibility
        {
            get => _sendToDeveloperEthernetErrorVisibility;
            set
            {
                _sendToDeveloperEthernetErrorVisibility = value;
                OnPropertyChanged(nameof(SendToDeveloperEthernetErrorVisibility));
            }
        }
        public double SendToDeveloperEthernetErrorOpacity
        {
            get => _sendToDeveloperEthernetErrorOpacity;
            set
            {
                _sendToDeveloperEthernetErrorOpacity = value;
                OnPropertyChanged(nameof(SendToDeveloperEthernetErrorOpacity));
            }
        }
    }
}
