using System;
using System.Collections.Generic;
using System.Linq;

namespace TelvoZo.Components
{
    /// <summary>
    /// Error page: a title, a description and an "Обновить" button that runs the update action and
    /// then every action added under a key. Adding a key again replaces its action.
    /// </summary>
    public class ExceptionPageComponentViewModel : BaseViewModel
    {
        private Action updateAction;
        private readonly Dictionary<string, Action> updateActions = new Dictionary<string, Action>();

        public RelayCommand UpdateCommand { get; set; }

        public ExceptionPageComponentViewModel(object navigationService)
        {
            UpdateCommand = new RelayCommand(Update, obj => true);
        }

        private string _exceptionTitle;
        public string ExceptionTitle
        {
            get { return _exceptionTitle; }
            set { _exceptionTitle = value; OnPropertyChanged(); }
        }

        private string _exceptionDesc;
        public string ExceptionDesc
        {
            get { return _exceptionDesc; }
            set { _exceptionDesc = value; OnPropertyChanged(); }
        }

        public void SetExceptionTitle(string title) => ExceptionTitle = title;
        public void SetExceptionDesc(string desc) => ExceptionDesc = desc;
        public void SetUpdateAction(Action action) => updateAction = action;
        public void AddActionToUpdate(string key, Action action) => updateActions[key] = action;

        /// <summary>
        /// Runs over a copy, since a failing action may add its key again while this runs.
        /// </summary>
        private void Update(object obj)
        {
            updateAction?.Invoke();
            foreach (Action action in updateActions.Values.ToList())
                action();
        }
    }
}
