/*
 * Backs the profile "about" page by showing the running assembly's version as display text and
 * offering three commands. Two of the commands hand document addresses from App.Config to the
 * operating system's shell, and the third sends the profile navigation service to the model titled
 * "ProfilePage".
 */
using ModernWpf.Controls;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public class ProfileAboutViewModel : BaseViewModel
    {
        private NavigationService<ProfileComponentViewModel> _navigationService;
        private string _versionApp;

        public string VersionApp
        {
            get { return _versionApp; }
            set { _versionApp = value; OnPropertyChanged("VersionApp"); }
        }
        public ProfileAboutViewModel(Object navigationService)
        {
            // The `as` cast gives null when the argument is of any other type.
            _navigationService = navigationService as NavigationService<ProfileComponentViewModel>;
            // Assembly.GetName().Version is read from the executing assembly's metadata and prints
            // as dot-separated numeric parts.
            VersionApp = $"Версия приложения: {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";
            InitCommands();
        }

        private void InitCommands()
        {
            UserAgreementCommand = new RelayCommand(UserAgreement, (obj) => true);
            PoliticsCommand = new RelayCommand(Politics, (obj) => true);
            BackToProfilePageCommand = new RelayCommand(BackToProfilePage, (obj) => true);
        }

        public RelayCommand UserAgreementCommand { get; set; }
        public RelayCommand PoliticsCommand { get; set; }
        public RelayCommand BackToProfilePageCommand { get; set; }
        
        private void UserAgreement(object obj)
        {
            // UseShellExecute = true makes Windows open the configured document with its default
            // handler instead of trying to start it as an executable.
            Process.Start(new ProcessStartInfo(App.Config.docs.useragreement) { UseShellExecute = true });
        }

        private void Politics(object obj)
        {
            Process.Start(new ProcessStartInfo(App.Config.docs.privacypolicy) { UseShellExecute = true });
        }

        private void BackToProfilePage(object obj)
        {
            // The model is looked up by title on every call, and FirstOrDefault yields null when
            // no model has that title.
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "ProfilePage").FirstOrDefault());
        }
    }
}
