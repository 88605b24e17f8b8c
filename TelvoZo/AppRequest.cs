/*
 * Holds one instance of each request type used for the app's API calls, all created together in
 * the constructor and exposed as public fields for callers to use directly. It also keeps an
 * online flag that raises a property change notification through BaseViewModel whenever it is set,
 * so bound views can react to it.
 */
using System.Net.Http;
using System.Web;
using System.Windows;
using TelvoZo.Properties;
using Newtonsoft.Json;

namespace TelvoZo
{
	public class AppRequest : BaseViewModel
	{
		public RequestConfig requestConfig;
		public RequestPlaylist requestPlaylist;
		public RequestEpg requestEpg;
		public RequestInfo requestInfo;
		public RequestChannel requestChannel;
		public RequestRegistration requestRegistration;
		public RequestLogin requestLogin;
		public RequestFavorite requestFavorite;
		public RequestForgotPassword requestForgotPassword;
		public RequestLogout requestLogout;
		public RequestPayment requestPayment;
		public RequestSyncFavorite requestSyncFavorite;
		public RequestFeedBack requestFeedBack;
		public RequestUpdate requestUpdate;
		public RequestUpdateV4 requestUpdateV4;
		public RequestStream requestStream;

		private bool _isOnline;

		public AppRequest()
		{
			requestConfig = new RequestConfig();
			requestPlaylist = new RequestPlaylist();
			requestEpg = new RequestEpg();
			requestInfo = new RequestInfo();
			requestChannel = new RequestChannel();
			requestRegistration = new RequestRegistration();
			requestLogin = new RequestLogin();
			requestFavorite = new RequestFavorite();
			requestForgotPassword = new RequestForgotPassword();
			requestLogout = new RequestLogout();
			requestPayment = new RequestPayment();
			requestSyncFavorite = new RequestSyncFavorite();
			requestFeedBack = new RequestFeedBack();
			requestUpdate = new RequestUpdate();
			requestUpdateV4 = new RequestUpdateV4();
			requestStream = new RequestStream();
		}

		/// <summary>
		/// The setter raises the notification on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public bool IsOnline
		{
			get => _isOnline;
			set
			{
				_isOnline = value;
				OnPropertyChanged("IsOnline");
			}
		}

		private async void UpdateAppData()
		{
		}
	}
}
