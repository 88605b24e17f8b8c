/*
 * Wraps one Channel in a view model, so replacing it notifies bindings under "Channel".
 */
namespace TelvoZo.V4
{
    public class ChannelContainer : BaseViewModel
    {
        private Channel _channel { get; set; }
        public Channel Channel 
        {
            get => _channel;
            set 
            {
                _channel = value;
                OnPropertyChanged("Channel");           
            }
        }
    }
}
