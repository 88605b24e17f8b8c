/*
 * Reuses one support dialog and its view model for every showing: each ShowDialog clears the form
 * and loads the channel store only on first need. ShowAsync is not awaited, so ShowDialog returns
 * without waiting for the dialog to close.
 */
namespace TelvoZo.Components
{
    public class SupportService
    {
        private SupportDialog supportDialog;
        private SupportViewModel supportViewModel;
        
        public SupportService()
        {
            supportDialog = new SupportDialog();
            supportViewModel = new SupportViewModel();
            
            // The view model is bound once here; later calls only reset its contents.
            supportDialog.DataContext = supportViewModel;
        }
        
        public void ShowDialog()
        {
            supportViewModel.ResetForm();
            
            // The store is filled only while it is null, so later showings keep the channels
            // already loaded.
            if (supportViewModel.channelStore == null)
                supportViewModel.InitChannelStore();

            supportDialog.ShowAsync();
        }

        public void HideDialog()
        {
            supportDialog.Hide();
        }
    }
}
