using System;
using System.Collections.Generic;
using System.Linq;

namespace TelvoZo.Components
{
    /// <summary>
    /// Error page: a title, a description and an "Обновить" button that runs the update action and
    /// then the actions added under a key since the last run. Adding a key again replaces its action.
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
        /// Runs over a copy and clears the keys first, so an action that fails again adds its key
        /// again while earlier retries are not repeated.
        /// </summary>
        private void Update(object obj)
        {
            var actions = updateActions.Values.ToList();
            updateActions.Clear();
            updateAction?.Invoke();
            foreach (Action action in actions)
                action();
        }
    }
}
