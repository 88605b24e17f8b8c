/*
 * Sends the app's HTTP requests and turns failures into on-screen error states. Load adds the
 * agent and token headers, sends the request with a fresh HttpClient, and returns the body as a
 * string or null, recording the last response and a status text in instance fields. On failure it
 * calls CheckTypeConnectForNotify on the UI thread. That method picks a reaction from the active
 * window's type, from internet availability and from the connection type: an exception page with a
 * retry action, a stream error overlay in the player, or a timed notice. The notice branches read
 * _response, so they rely on Load having just cleared it in its catch block.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TelvoZo.Components;
using TelvoZo.Properties;

namespace TelvoZo
{
	public abstract class RequestBase
	{
		private bool _isLoading;
		private bool _isSuccess;
		private bool _isError;

		/// <summary>
		/// Holds the last successful response and is set to null on failure, which is what the
		/// notice branches of CheckTypeConnectForNotify test.
		/// </summary>
		private HttpResponseMessage _response;
		private Exception _error;

		/// <summary>
		/// Cleared when Load starts and set back to true when it ends, on both the offline early
		/// return and the finally path.
		/// </summary>
		protected bool IsAllowRequest { set; get; }
		/// <summary>
		/// Set by Load to the HttpStatusCode name on success (for example "OK" for 200) or to
		/// "Error" for any exception, and reported by the metric call.
		/// </summary>
		protected string StatusCode { get; set; }
		
		
		
		public RequestBase()
		{
			_isLoading = false;
			_isSuccess = false;
			_isError = false;
			
			_response = null;
			_error = null;

			IsAllowRequest = true;
		}

		/// <summary>
		/// Returns the response body as a string, or null when offline or when sending, status
		/// checking or reading fails, so callers must handle null. type selects both the failure
		/// reaction and whether a connect metric is sent.
		/// </summary>
		public async Task<object> Load(HttpRequestMessage request, E_METRIC_CONNECT_TYPE type)
		{
			IsAllowRequest = false;
			
			_isLoading = true;

			// This check runs before the try, so the offline path skips the finally block and
			// sends no metric.
			if (!Utils.IsInternetAvailable)
			{
				IsAllowRequest = true;
				CheckTypeConnectForNotify(type);
				return null;
			}
			
			// Each header is added only when it is absent, so a value the caller already set is
			// kept. X-token is added only when settings hold a non-blank token.
			if (!request.Headers.Contains("X-LHD-Agent"))
			{
				request.Headers.Add("X-LHD-Agent", Utils.GetXLHDAgent());
			}
			
			if (!request.Headers.Contains("X-token") && !string.IsNullOrWhiteSpace(Settings.Default.Xtoken))
			{
				request.Headers.Add("X-token", Settings.Default.Xtoken);
			}
			
			try
			{
				// A new client is made for each call and disposed only after the body has been
				// read, because the read is awaited inside the using block.
				using (var client = new HttpClient())
				{
					var response = await client.SendAsync(request);
					
					// Any status outside 200–299 throws here, so a 404 or a 500 takes the catch
					// path and is recorded as "Error" rather than as its code.
					response.EnsureSuccessStatusCode();
					
					_response = response;
					StatusCode = response.StatusCode.ToString();
					_isError = false;
					
					return await response.Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex)
			{
				_isError = true;
				_error = ex;
				_response = null;
				StatusCode = "Error";

				// The reaction touches WPF views, so it is marshalled to the UI thread. Because
				// CheckTypeConnectForNotify is async void, Invoke returns once that method reaches
				// its first await, not after a notice's two-second delay.
				Application.Current.Dispatcher.Invoke(() =>
				{
					CheckTypeConnectForNotify(type);
				});
				
				return null;
			}
			finally
			{
				_isLoading = false;
				IsAllowRequest = true;

				// Only PLAYLIST, EPG and STREAM connections are reported, after success or failure
				// alike, with the request host and the StatusCode text.
				if (type == E_METRIC_CONNECT_TYPE.PLAYLIST || type == E_METRIC_CONNECT_TYPE.EPG || type == E_METRIC_CONNECT_TYPE.STREAM)
				{
					App.moduleAppMetrcia.SendConnect(type, request.RequestUri.Host, statusCode: StatusCode);
				}
			}
		}
		
		/// <summary>
		/// The reaction depends on the active window. A MainWindow gets a full-window exception
		/// page, and a NavigationViewWindow gets an exception page, a player overlay or a timed
		/// notice depending on type. Windows of any other type get no reaction.
		/// </summary>
		public async void CheckTypeConnectForNotify(E_METRIC_CONNECT_TYPE type)
		{
			if (App.ActiveWindow is MainWindow mainWindow)
			{
				// Offline: the retry reloads remote data and reruns the web view's post-load step,
				// and it hides the page only if the connection has come back.
				if (!Utils.IsInternetAvailable)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						MainWindowViewModel viewmodel = mainWindow.DataContext as MainWindowViewModel;
						// The first navigation model is taken as the exception page, and its view
						// model is cast to match.
						NavigationModel navModel = viewmodel.NavigationService.NavigationModels[0];
						
						var navigationViewModel = navModel.RouteViewModel as ExceptionPageComponentViewModel;
						navigationViewModel.SetExceptionTitle("Отсутствует соединение с интернетом");
						navigationViewModel.SetExceptionDesc("Пожалуйста, проверьте соединение и попробуйте снова.");
						navigationViewModel.SetUpdateAction(async () =>
						{
							await ((Application.Current as App)).LoadRemoteData();
							mainWindow.WEBVIEW__WebViewAfterLoad();
							
							if (Utils.IsInternetAvailable)
							{
								viewmodel.CurrentVM = null;
							}
						});
						viewmodel.CurrentVM = navModel.RouteViewModel;
					});
				}
				else
				{
					// Online but failed: the page is shown only for UPDATE, CONFIG, and CHANNEL
					// while the last selected channel is not yet loaded. Each of these registers a
					// keyed retry that reruns the failed step.
					MainWindowViewModel viewmodel = mainWindow.DataContext as MainWindowViewModel;
					NavigationModel navModel = viewmodel.NavigationService.NavigationModels[0];
					
					var navigationViewModel = navModel.RouteViewModel as ExceptionPageComponentViewModel;
					navigationViewModel.SetExceptionTitle("Сервис временно недоступен. ");
					navigationViewModel.SetExceptionDesc("Мы делаем все, чтобы это исправить. Пожалуйста, попробуйте нажать кнопку “Обновить” или зайдите позже.");

					if (type == E_METRIC_CONNECT_TYPE.UPDATE)
					{
						navigationViewModel.AddActionToUpdate("UPDATE", async () =>
						{
							await mainWindow.CheckUpdate();
						});
						
						viewmodel.CurrentVM = navModel.RouteViewModel;
					}
					else if (type == E_METRIC_CONNECT_TYPE.CONFIG)
					{
						navigationViewModel.AddActionToUpdate("CONFIG", async () =>
						{
							await (Application.Current as App).LoadConfig();
						});
						
						viewmodel.CurrentVM = navModel.RouteViewModel;
					}
					else if (type == E_METRIC_CONNECT_TYPE.CHANNEL)
					{
						if (!App.IsLoadLastSelectedChannel)
						{
							navigationViewModel.AddActionToUpdate("CHANNEL", async () =>
							{
								await (Application.Current as App).LoadLastSelectedChannel();
							});
							
							viewmodel.CurrentVM = navModel.RouteViewModel;
						}
					}
					
					// This action hides the page and is registered for every type, including types
					// for which the page was not shown.
					navigationViewModel.AddActionToUpdate("DEFAULT", () =>
					{
						viewmodel.CurrentVM = null;
					});
				}
			}
			else if (App.ActiveWindow is NavigationViewWindow navigationViewWindow)
			{
				// This check does not exclude the type checks below. An offline PLAYLIST failure,
				// for example, then reaches the PLAYLIST block, which rewrites the title and
				// description and navigates to the page again.
				if (!Utils.IsInternetAvailable)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						App.notificationService.HideDialog();
						
						if (navigationViewWindow.DataContext is NavigationViewWindowViewModel viewmodel)
						{
							// In either pane state the navigation pane fades out and the content
							// margin drops to zero, so the exception page gets the full width.
							if (navigationViewWindow.navigationView.IsPaneOpen)
							{
								Utils.FadeOut(navigationViewWindow.navigationView, 100);
								navigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0);
							}
							else
							{
								Utils.FadeOut(navigationViewWindow.navigationView, 100);
								navigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0);
							}
							
							navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
							navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Transparent;
							
							var exceptionModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "ExceptionComponent").FirstOrDefault();
							var navigationViewModel = exceptionModel.RouteViewModel as ExceptionPageComponentViewModel;
							navigationViewModel.SetExceptionTitle("Отсутствует соединение с интернетом");
							navigationViewModel.SetExceptionDesc("Пожалуйста, проверьте подключение к интернету.");
							navigationViewModel.AddActionToUpdate("ETHERNET", async () =>
							{
								// Still offline: the action waits 200 ms and rebuilds the page
								// through CheckTypeConnectForNotify, so each press checks the
								// connection again.
								if (!Utils.IsInternetAvailable)
								{
									await Task.Delay(200);
									this.CheckTypeConnectForNotify(type);
									return;
								}
								
								var playerModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
								var playerViewModel = (playerModel.RouteViewModel as MainPlayerViewModel).CurrentVM;
								// The pane, its 48-pixel left margin and the player title bar are
								// restored only outside full-screen mode. Because of the != true
								// test, a null player view model counts as not full screen.
								if (playerViewModel?.IsFullScreenMode != true)
								{
									Utils.FadeIn(navigationViewWindow.navigationView, 100);
									navigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(48, 0, 0, 0);
									navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
								}
								
								viewmodel.NavigationService.NavigateTo(playerModel);
								
								navigationViewWindow.navigationView.SelectedItem = null;
							});
							viewmodel.NavigationService.NavigateTo(exceptionModel);
						}
					});
				}

				// The retry for a playlist failure requests the cached playlist and returns to the
				// player only if App.PlaylistError is false afterwards.
				if (type == E_METRIC_CONNECT_TYPE.PLAYLIST)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						App.notificationService.HideDialog();
						
						if (navigationViewWindow.DataContext is NavigationViewWindowViewModel viewmodel)
						{
							if (navigationViewWindow.navigationView.IsPaneOpen)
							{
								Utils.FadeOut(navigationViewWindow.navigationView, 100);
								navigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0);
							}
							else
							{
								Utils.FadeOut(navigationViewWindow.navigationView, 100);
								navigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0);
							}
							
							navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
							navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Transparent;
							
							var exceptionModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "ExceptionComponent").FirstOrDefault();
							var navigationViewModel = exceptionModel.RouteViewModel as ExceptionPageComponentViewModel;
							
							navigationViewModel.SetExceptionTitle("Произошла ошибка.");
							navigationViewModel.SetExceptionDesc("Пожалуйста, попробуйте нажать кнопку “Обновить” или зайдите позже");
							
							navigationViewModel.AddActionToUpdate("PLAYLIST", async () =>
							{
								await (Application.Current as App).RequestForCachedPlaylist();

								if (App.PlaylistError)
								{
									return;
								}
								
								var playerModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
								var playerViewModel = (playerModel.RouteViewModel as MainPlayerViewModel).CurrentVM;
								if (playerViewModel?.IsFullScreenMode != true)
								{
									Utils.FadeIn(navigationViewWindow.navigationView, 100);
									navigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(48, 0, 0, 0);
									navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
								}
								
								viewmodel.NavigationService.NavigateTo(viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault());
							});
							viewmodel.NavigationService.NavigateTo(exceptionModel);

							// The flag is cleared after the page is shown, so the retry's check
							// reads false unless the flag is set again during
							// RequestForCachedPlaylist.
							App.PlaylistError = false;
						}
					});
				}
				else if (type == E_METRIC_CONNECT_TYPE.STREAM)
				{
					// A stream failure keeps the user on the player and shows an error overlay
					// with a retry button. Nothing is shown when the player has no current view
					// model.
					Application.Current.Dispatcher.Invoke(() =>
					{
						App.notificationService.HideDialog();
						
						if (navigationViewWindow.DataContext is NavigationViewWindowViewModel viewmodel)
						{
							var playerModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
							var playerViewModel = (playerModel.RouteViewModel as MainPlayerViewModel).CurrentVM;
							
							if (playerViewModel != null)
							{
								// The mode is saved before the full-screen switch to ErrorStream
								// so that the retry can restore it.
								var previousTitleBarMode = navigationViewWindow.TitleBar.TitleBarMode;
								
								if (playerViewModel.IsFullScreenMode)
								{
									navigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.ErrorStream;
								}
								
								playerViewModel.SetErrorText("Трансляция временно не работает, приносим свои извинения.");
								playerViewModel.SetBtnText("Обновить");
								
								// The retry hides the overlay, passes the current channel back to
								// the channel selection handler and restores the saved title bar
								// mode.
								playerViewModel.StreamErrorUpdateAction = () =>
								{
									playerViewModel.ErrorStreamContainerVisibility = Visibility.Collapsed;
									
									navigationViewWindow.HandleChannelsListViewSelection(navigationViewWindow.CurrentChannelV4);
									
									navigationViewWindow.TitleBar.TitleBarMode = previousTitleBarMode;
								};
								playerViewModel.ErrorStreamContainerVisibility = Visibility.Visible;
							}
						}
					});
				}
				else if (type == E_METRIC_CONNECT_TYPE.PAYMENT)
				{
					// SHOW MESSAGE AS DIALOG WINDOW
					if (_response == null)
					{
						// Notices for these remaining types show for two seconds, while _response
						// is null, which a failed call sets.
						App.notificationService.SetNotifyText("Не удалось оформить подписку. Пожалуйста, попробуйте позже. ");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
				else if (type == E_METRIC_CONNECT_TYPE.LOGIN)
				{
					if (_response == null)
					{
						App.notificationService.SetNotifyText("Не удалось войти в аккаунт. Пожалуйста, попробуйте позже.");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
				else if (type == E_METRIC_CONNECT_TYPE.REGISTRATION)
				{
					if (_response == null)
					{
						App.notificationService.SetNotifyText("Не удалось зарегистрировать аккаунт. Пожалуйста, попробуйте позже.");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
				else if (type == E_METRIC_CONNECT_TYPE.FORGOT_PASSWORD)
				{
					if (_response == null)
					{
						App.notificationService.SetNotifyText("Не удалось отправить письмо для восстановления. Пожалуйста, попробуйте позже.");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
				else if (type == E_METRIC_CONNECT_TYPE.LOGOUT)
				{
					if (_response == null)
					{
						App.notificationService.SetNotifyText("Не удалось выйти из аккаунта. Пожалуйста, попробуйте позже.");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
				else if (type == E_METRIC_CONNECT_TYPE.FAVORITE)
				{
				
				}
				else if (type == E_METRIC_CONNECT_TYPE.EPG)
				{
					if (_response == null)
					{
						App.notificationService.SetNotifyText("Не удалось загрузить телепрограмму. Попробуйте позже.");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
				else if (type == E_METRIC_CONNECT_TYPE.FEEDBACK)
				{
					if (_response == null)
					{
						App.notificationService.SetNotifyText("При отправке формы возникла ошибка. Пожалуйста, повторите попытку позднее.");
						App.notificationService.ShowDialogContent();
						await Task.Delay(2000);
						App.notificationService.HideDialog();
					}
				}
			}
		}
	}
}
