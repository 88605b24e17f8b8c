/*
 * Runs the forgot-password page: it keeps the email in step with the login page's view model,
 * checks it against a pattern, posts it as a reset request and switches from the form to a success
 * panel. The constructor finds the "ProfileLoginPage" navigation model once. The Email setter
 * writes through to that model's ProfileLoginViewModel, and the loaded command reads the address
 * back from it, so both pages show the same address. An error disables the send button until the
 * email is edited again.
 */
using ModernWpf.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace TelvoZo.Components
{
    public class ProfileForgotPasswordViewModel : BaseViewModel
    {
        private NavigationService<ProfileComponentViewModel> _navigationService;
        /// <summary>
        /// Set once in the constructor, then used both to share the email with the login view model
        /// and as the back-navigation target.
        /// </summary>
        private NavigationModel profileLoginNavModel;

        private string _email;
        private bool _isError;
        private string _errorText;
        private bool _buttonEnabled;
        private string _successfullText;
        /// <summary>
        /// The form starts visible and the success panel collapsed; ForgotPasswordViewLoaded
        /// restores this pair on each load.
        /// </summary>
        private Visibility _mainContainerVisibility = Visibility.Visible;
        private Visibility _successContainerVisibility = Visibility.Collapsed;
    

        public string Email
        {
            get { return _email; }
            set { 
                _email = value;
                // Any edit clears the error first and then enables the button only for non-empty
                // text, so editing after a failed send re-enables it.
                IsError = false; 
                if(!string.IsNullOrEmpty(_email))
                {
                    ButtonEnabled = true;
                }
                else
                {
                    ButtonEnabled = false;
                }
                (profileLoginNavModel.RouteViewModel as ProfileLoginViewModel).Login = _email;
                OnPropertyChanged("Email"); 
            }
        }
        public bool IsError
        {
            get { return _isError; }
            set { 
                _isError = value; 
                // Only setting true touches ButtonEnabled; clearing the error leaves the button as
                // it is, and the Email setter recomputes it.
                if(_isError)
                {
                    ButtonEnabled = false;
                }
                OnPropertyChanged("IsError"); 
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { _errorText = value; OnPropertyChanged("ErrorText"); }
        }

        public bool ButtonEnabled
        {
            get { return _buttonEnabled; }
            set { _buttonEnabled = value; OnPropertyChanged("ButtonEnabled"); }
        }

        public string SuccessfullText
        {
            get { return _successfullText; }
            set { _successfullText = value; OnPropertyChanged("SuccessfullText"); }
        }

        public Visibility SuccessContainerVisibility
        {
            get { return _successContainerVisibility; }
            set { _successContainerVisibility = value; OnPropertyChanged("SuccessContainerVisibility"); }
        }

        public Visibility MainContainerVisibility
        {
            get { return _mainContainerVisibility; }
            set { _mainContainerVisibility = value; OnPropertyChanged("MainContainerVisibility"); }
        }


        public ProfileForgotPasswordViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<ProfileComponentViewModel>;
            profileLoginNavModel = _navigationService.NavigationModels
                                .Where(model => model.Title == "ProfileLoginPage")
                                .FirstOrDefault();
            InitCommands();
        }

        private void InitCommands()
        {
            ForgotPasswordViewLoadedCommand = new RelayCommand(ForgotPasswordViewLoaded, (obj) => true);
            SendEmailForgotPasswordCommand = new RelayCommand(SendEmailForgotPassword, (obj) => true);
            BackToProfilePageCommand = new RelayCommand(BackToProfilePage, (obj) => true);
        }

        public RelayCommand ForgotPasswordViewLoadedCommand { get; set; }
        public RelayCommand SendEmailForgotPasswordCommand { get; set; }
        public RelayCommand BackToProfilePageCommand { get; set; }
        public bool ValidateEmail(string email)
		{
			// A null address returns false.
			if (email == null)
				return false;

			if (email != null &&
				!Regex.IsMatch(email,
					@"^[_a-z0-9-]+(\.[_a-z0-9-]+)*@[a-z0-9-]+(\.[a-z0-9-]+)*(\.[a-z]{2,})$",
					RegexOptions.IgnoreCase))
				return false;

			return true;
		}

        private void ForgotPasswordViewLoaded(object obj)
        {
            // Each load shows the form again, even if the success panel was left visible last
            // time.
            SuccessContainerVisibility = Visibility.Collapsed;
            MainContainerVisibility = Visibility.Visible;
            ProfileLoginViewModel profileLoginViewModel = profileLoginNavModel.RouteViewModel as ProfileLoginViewModel;
            // Assigning through the Email setter also clears any error and recomputes the button
            // state.
            Email = profileLoginViewModel.Login;
        }

        private async void SendEmailForgotPassword(object obj)
        {
            if(!ValidateEmail(Email))
            {
                ErrorText = "Некорректный email";
                // IsError = true also disables the send button.
                IsError = true;
                return;
            }
            // The request body carries the single key "email".
            Dictionary<string, string> emailForgotPasswordPostData = new Dictionary<string, string>();
            emailForgotPasswordPostData.Add("email", Email);

            NotificationService notifyService = App.notificationService;
            // The loader is shown before the await, and each of the three outcomes below hides it.
            notifyService.ShowDialogLoader();

            var response = await App.appRequest.requestForgotPassword.PerformRequestForgotPassword(emailForgotPasswordPostData);
            // A null response gets a generic try-again message instead of a server message.
            if (response == null)
            {
                notifyService.HideDialog();
                ErrorText = "Не удалось отправить письмо для восстановления. Пожалуйста, попробуйте позже.";
                IsError = true;
                return;
            }
            // The response's text is parsed, and the server's message is shown either as the error
            // text or as the success text, depending on the success flag.
            V4.ForgotPasswordResponse forgotResp = JsonConvert.DeserializeObject<V4.ForgotPasswordResponse>(response.ToString());
            if (!forgotResp.success)
            {
                notifyService.HideDialog();
                ErrorText = forgotResp.message;
                IsError = true;
            }
            else
            {
                notifyService.HideDialog();
                SuccessfullText = forgotResp.message;
                // On success the form is swapped for the success panel.
                MainContainerVisibility = Visibility.Collapsed;
                SuccessContainerVisibility = Visibility.Visible;
            }
        }

        private void BackToProfilePage(object obj)
        {
            // Returns to the login page model found in the constructor.
            _navigationService.NavigateTo(profileLoginNavModel);
        }
    }
}
