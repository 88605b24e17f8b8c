/*
 * Turns an error into a page in the NavigationViewWindow. ErrorHandle dispatches on the exception
 * message, and only the message CONFIG has a case; any other message is ignored. For that case it
 * fills the title and description of the ExceptionComponent route's view model and navigates to
 * that route. The target window comes from SetExceptionWindow, which HandlerException calls when
 * it is created.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Windows.Services.Store;

namespace TelvoZo.Components
{
    public class ExceptionService
    {
        private Window ExceptionWindow { get; set; }

        public ExceptionService()
        {
        }

        public void SetExceptionWindow(Window window)
        {
            this.ExceptionWindow = window;
        }

        public void ErrorHandle(Exception exception)
        {
            string titleException = String.Empty;
            string descException = String.Empty;
            Action updateAction;
            // The message itself is the error code, so the exception's type plays no part in the
            // choice.
            switch (exception.Message)
            {
                case "CONFIG":
                    titleException = "Сервис временно недоступен.";
                    descException = "Мы делаем все, чтобы это исправить. Пожалуйста, попробуйте нажать кнопку “Обновить” или зайдите позже.";
                    updateAction = async () =>
                    {
                        await(Application.Current as App).LoadConfig();
                    };
                    this.ShowException(titleException, descException, updateAction);
                    break;
            }
        }

        private void ShowException(string titleException, string descException, Action updateAction)
        {
            // Nothing is shown when the stored window is the MainWindow or is not a
            // NavigationViewWindow.
            if (!(this.ExceptionWindow is MainWindow))
            {
                NavigationViewWindow navigationWindow = this.ExceptionWindow as NavigationViewWindow;

                if (navigationWindow != null)
                {
                    NavigationViewWindowViewModel navigationWindowVM = navigationWindow.DataContext as NavigationViewWindowViewModel;

                    // The ExceptionComponent route is looked up twice: once to fill its view model
                    // and once to navigate to it.
                    ExceptionPageComponentViewModel exceptionPageComponentVM =
                        (from model in navigationWindowVM.NavigationService.NavigationModels
                            where model.Title == "ExceptionComponent"
                            select model).FirstOrDefault().RouteViewModel as ExceptionPageComponentViewModel;

                    exceptionPageComponentVM.SetExceptionTitle(titleException);
                    exceptionPageComponentVM.SetExceptionDesc(descException);

                    navigationWindowVM.NavigationService.NavigateTo(
                        (from model in navigationWindowVM.NavigationService.NavigationModels
                            where model.Title == "ExceptionComponent"
                            select model).FirstOrDefault());
                }
            }
        }
    }
}
