/*
 * Runs Zoom meetings from the viewer through the Zoom SDK wrapper and acts as the view model for
 * the meeting dialog. OpenMyMeeting sets up in a fixed order: it initializes the SDK and
 * authenticates the app, then logs the user in with credentials kept in the Windows credential
 * store, and only then gets the meeting and pre-meeting services, asks for the meeting list and
 * shows the dialog. The remaining commands assume those services exist. SDK callbacks fill
 * MeetingItems and drive InMeeting, IsSharing and IsLoggedIn. Entering a meeting starts sharing
 * the main window. Cleanup ends the meeting and logs out before the SDK is released.
 */
using Common;
using CredentialManagement;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ZOOM_SDK_DOTNET_WRAP;

namespace DotCamViewer
{
    /// <summary>
    /// One row of the meeting list: the number in dash-grouped form from FormatMeetingId, the
    /// topic, and the start time as local text.
    /// </summary>
    public class MeetingItem
    {
        public string Id { get; set; }
        public string Topic { get; set; }
        public string Time { get; set; }
    }

    public class ZoomAppController : ViewModelBase
    {
        /// <summary>
        /// Target name under which the Zoom e-mail and password are saved in the Windows credential
        /// store, for this computer.
        /// </summary>
        private const string CredentialStoreTargetName = "DotCam Viewer/Zoom";

        /// <summary>
        /// Set only when SDK authentication succeeds, so after a failed attempt the next
        /// InitializeAsync authenticates again.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Replaced on every authentication attempt. The callback, which is registered once, reads
        /// this field when it fires and so completes the current attempt's task.
        /// </summary>
        private TaskCompletionSource<bool> authentication;
        private IAuthServiceDotNetWrap authService;
        private IMeetingServiceDotNetWrap meetingService;
        private IPreMeetingServiceDotNetWrap preMeetingService;
        private IMeetingShareControllerDotNetWrap meetingShareController;

        private bool _inMeeting;
        private bool _isSharing;
        private bool _isLoggedIn;

        public MainWindow MainController { get; set; }
        public ObservableCollection<MeetingItem> MeetingItems { get; } = new ObservableCollection<MeetingItem>();

        /// <summary>
        /// Set from SDK callbacks: InMeeting from meeting status, IsSharing from share
        /// notifications, and IsLoggedIn from the login result and Logout.
        /// </summary>
        public bool InMeeting { get => _inMeeting; set => SetField(ref _inMeeting, value); }
        public bool IsSharing { get => _isSharing; set => SetField(ref _isSharing, value); }
        public bool IsLoggedIn { get => _isLoggedIn; set => SetField(ref _isLoggedIn, value); }

        /// <summary>
        /// Each getter builds a new RelayCommand. Join and Edit take the meeting number as the
        /// dash-grouped text shown in the list. Start, Join, End and Sharing use meetingService,
        /// which exists only after OpenMyMeeting has logged in.
        /// </summary>
        public ICommand ZoomOpenCommand => new RelayCommand(p => OpenMyMeeting());
        public ICommand ZoomStartCommand => new RelayCommand(p => StartMeeting());
        public ICommand ZoomJoinCommand => new RelayCommand(p => JoinMeeting(ParseMeetingId((string)p)));
        public ICommand ZoomEditCommand => new RelayCommand(p => EditMeeting(ParseMeetingId((string)p)));
        public ICommand ZoomEndCommand => new RelayCommand(p => EndMeeting());
        public ICommand ZoomSharingCommand => new RelayCommand(p => StartSharing());
        public ICommand ZoomScheduleCommand => new RelayCommand(p => ScheduleMeeting());
        public ICommand ZoomLogoutCommand => new RelayCommand(p => Logout());

        public void Cleanup()
        {
            if (authService != null)
            {
                // The meeting is ended and the user signed out before the SDK is cleaned up, also
                // when authentication failed. When the SDK was never initialized, nothing is done.
                Logout();
                CZoomSDKeDotNetWrap.Instance.CleanUp();
            }
        }

        /// <summary>
        /// Each step runs only if the one before it succeeded. The services are fetched and their
        /// callbacks added only once, because of the null checks. ListMeeting answers through
        /// OnListMeeting, which fills the list the modal dialog is bound to.
        /// </summary>
        private async void OpenMyMeeting()
        {
            bool success = await InitializeAsync();
            if (success)
                success = await LoginAsync();

            if (success)
            {
                if (meetingService == null)
                {
                    meetingService = CZoomSDKeDotNetWrap.Instance.GetMeetingServiceWrap();
                    meetingService.Add_CB_onMeetingStatusChanged(OnMeetingStatusChanged);
                }
                if (preMeetingService == null)
                {
                    CZoomSDKeDotNetWrap.Instance.InitializePreMeetingService();
                    preMeetingService = CZoomSDKeDotNetWrap.Instance.GetPreMeetingServiceWrap();
                    preMeetingService.Add_CB_onScheduleOrEditMeeting(OnScheduleOrEditMeeting);
                    preMeetingService.Add_CB_onListMeeting(OnListMeeting);
                }

                preMeetingService.ListMeeting();
                ZoomMeetingView window = new ZoomMeetingView { Owner = MainController, DataContext = this };
                window.ShowDialog();
            }
        }

        private void StartMeeting()
        {
            MainController.StopAuxCamera();

            // Starts the meeting as a normal signed-in user with video turned on.
            StartParam param = new StartParam
            {
                userType = SDKUserType.SDK_UT_NORMALUSER,
                normaluserStart = new StartParam4NormalUser
                {
                    isVideoOff = false,
                },
            };
            meetingService.Start(param);
        }

        private void JoinMeeting(ulong meetingId)
        {
            MainController.StopAuxCamera();

            // Joins the numbered meeting as a normal user with video turned on.
            JoinParam param = new JoinParam
            {
                userType = SDKUserType.SDK_UT_NORMALUSER,
                normaluserJoin = new JoinParam4NormalUser
                {
                    meetingNumber = meetingId,
                    isVideoOff = false,
                },
            };
            meetingService.Join(param);
        }

        private void ScheduleMeeting()
        {
            // The SDK's scheduling window opens at 300,200 with the main window as its parent. The
            // handle is narrowed to 32 bits to fit HWNDDotNet. The result comes back through
            // OnScheduleOrEditMeeting.
            WndPosition position = new WndPosition
            {
                left = 300,
                top = 200,
                hParent = new HWNDDotNet { value = (uint)new WindowInteropHelper(Application.Current.MainWindow).Handle },
            };
            preMeetingService.ScheduleMeeting(position);
        }

        private void EditMeeting(ulong meetingId)
        {
            WndPosition position = new WndPosition
            {
                left = 300,
                top = 200,
                hParent = new HWNDDotNet { value = (uint)new WindowInteropHelper(Application.Current.MainWindow).Handle },
            };
            preMeetingService.EditMeeting(position, meetingId);
        }

        private void EndMeeting()
        {
            // InMeeting is not cleared here; it changes only when the SDK reports the meeting as
            // ended.
            if (InMeeting)
                meetingService.Leave(LeaveMeetingCmd.END_MEETING);
        }

        /// <summary>
        /// Ends any meeting in progress first, then signs out only if a login had succeeded, so
        /// calling this twice does no harm.
        /// </summary>
        private void Logout()
        {
            if (InMeeting)
                meetingService.Leave(LeaveMeetingCmd.END_MEETING);

            if (IsLoggedIn)
            {
                authService.LogOut();
                IsLoggedIn = false;
            }
        }

        /// <summary>
        /// The share controller and its two callbacks are set up on the first call only. The main
        /// window is shared as an application; IsSharing is set later by
        /// OnShareContentNotification, not by this call.
        /// </summary>
        private void StartSharing()
        {
            if (meetingShareController == null)
            {
                meetingShareController = meetingService.GetMeetingShareController();
                meetingShareController.Add_CB_onSharingStatus(OnSharingStatusChanged);
                meetingShareController.Add_CB_onShareContentNotification(OnShareContentNotification);
            }

            IntPtr handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            meetingShareController.StartAppShare(new HWNDDotNet { value = (uint)handle.ToInt32() });
        }

        /// <summary>
        /// On failure the current list stays as it is. On success the list is rebuilt from scratch.
        /// </summary>
        private void OnListMeeting(PreMeetingAPIResult result, ulong[] listMeetings)
        {
            if (result == PreMeetingAPIResult.PREMETAPIRET_SUCCESS)
            {
                MeetingItems.Clear();
                foreach (ulong meetingId in listMeetings)
                {
                    IMeetingItemInfoDotNetWrap meetingItem = preMeetingService.GetMeetingItem(meetingId);
                    var startTime = meetingItem.GetCurrentStartTime();
                    // Meetings with no start time, or with a start time in 1970 (the Unix epoch
                    // year), are left out of the list.
                    if (startTime.HasValue && startTime.Value.Year != 1970)
                    {
                        MeetingItem item = new MeetingItem
                        {
                            Id = FormatMeetingId(meetingId),
                            Topic = meetingItem.GetMeetingTopic(),
                            Time = startTime.Value.ToLocalTime().ToString("MM/dd/yyyy hh:mm tt"),
                        };
                        MeetingItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// A successful schedule or edit fetches the list again, so the dialog shows the change.
        /// </summary>
        private void OnScheduleOrEditMeeting(PreMeetingAPIResult result, ulong meetingUniqueId)
        {
            if (result == PreMeetingAPIResult.PREMETAPIRET_SUCCESS)
                preMeetingService.ListMeeting();
        }

        /// <summary>
        /// Only the end of this user's own sharing clears IsSharing; all other statuses are
        /// ignored.
        /// </summary>
        private void OnSharingStatusChanged(SharingStatus status, uint userId)
        {
            if (status == SharingStatus.Sharing_Self_Send_End)
                IsSharing = false;
        }

        private void OnShareContentNotification(ValueType param)
        {
            ShareInfo info = (ShareInfo)param;
            int handle = new WindowInteropHelper(Application.Current.MainWindow).Handle.ToInt32();
            // Counts as sharing only when the content is an application share and the shared
            // window is this app's main window.
            IsSharing = info.eShareType == ShareType.SHARE_TYPE_AS && info.hwndSharedApp.value == (uint)handle;
        }

        /// <summary>
        /// Reaching the meeting starts sharing automatically. Statuses other than in-meeting and
        /// ended leave InMeeting unchanged.
        /// </summary>
        private void OnMeetingStatusChanged(MeetingStatus status, int result)
        {
            if (status == MeetingStatus.MEETING_STATUS_INMEETING)
            {
                InMeeting = true;
                StartSharing();
            }
            else if (status == MeetingStatus.MEETING_STATUS_ENDED)
            {
                InMeeting = false;
            }
        }

        /// <summary>
        /// Returns true at once if the user is already logged in. Otherwise the dialog is
        /// pre-filled from the credential store; cancelling it gives false.
        /// </summary>
        private Task<bool> LoginAsync()
        {
            if (IsLoggedIn)
                return Task.FromResult(true);

            ZoomLogin loginView = new ZoomLogin { Owner = MainController };
            Credential credentials = new Credential { Target = CredentialStoreTargetName, PersistanceType = PersistanceType.LocalComputer };
            if (credentials.Load())
            {
                loginView.Email = credentials.Username;
                loginView.Password = credentials.Password;
            }
            if (loginView.ShowDialog() == true)
            {
                // The entered credentials are saved before the login result is known.
                credentials.Username = loginView.Email;
                credentials.Password = loginView.Password;
                credentials.Save();

                // The callback is passed to Login as its context. The onLoginRet handler
                // registered in InitializeAsync calls it, and that completes the returned task.
                var tcs = new TaskCompletionSource<bool>();
                Action<bool> callback = result =>
                {
                    tcs.SetResult(result);
                };

                LoginParam param = new LoginParam
                {
                    loginType = LoginType.LoginType_Email,
                    emailLogin = new LoginParam4Email
                    {
                        userName = loginView.Email,
                        password = loginView.Password,
                        bRememberMe = false
                    },
                };
                authService.Login(param, callback);
                return tcs.Task;
            }

            return Task.FromResult(false);
        }

        private Task<bool> InitializeAsync()
        {
            if (isInitialized)
                return Task.FromResult(true);

            InitParam initParam = new InitParam
            {
                web_domain = "https://zoom.us",
            };
            // The SDK's native files are loaded from the ZoomRuntime folder under the
            // application's base directory.
            initParam.sdk_dll_path = AppDomain.CurrentDomain.BaseDirectory + @"ZoomRuntime\";
            // The SDK is initialized and its callbacks registered once; after a failed attempt only
            // authentication is asked again.
            if (authService != null || CZoomSDKeDotNetWrap.Instance.Initialize(initParam) == SDKError.SDKERR_SUCCESS)
            {
                authentication = new TaskCompletionSource<bool>();
                if (authService == null)
                {
                    authService = CZoomSDKeDotNetWrap.Instance.GetAuthServiceWrap();

                    authService.Add_CB_onAuthenticationReturn(ret =>
                    {
                        if (ret == AuthResult.AUTHRET_SUCCESS)
                        {
                            isInitialized = true;
                            authentication.SetResult(true);
                        }
                        else
                        {
                            MessageBox.Show("Failed to authenticate with ZOOM Service.");
                            authentication.SetResult(false);
                        }
                    });

                    // Registered here so it is added once. The context must be the Action<bool> from
                    // LoginAsync. Only LOGIN_SUCCESS and LOGIN_FAILED complete the login task; other
                    // statuses leave it waiting.
                    authService.Add_CB_onLoginRet((LOGINSTATUS status, IAccountInfo account, object context) =>
                    {
                        if (status == LOGINSTATUS.LOGIN_SUCCESS)
                        {
                            IsLoggedIn = true;
                            ((Action<bool>)context)(true);
                        }
                        else if (status == LOGINSTATUS.LOGIN_FAILED)
                        {
                            MessageBox.Show("Invalid ZOOM user name or password.");
                            ((Action<bool>)context)(false);
                        }
                    });
                }

                AuthParam authParam = new AuthParam
                {
                    appKey = "YOUR_ZOOM_APP_KEY",
                    appSecret = "YOUR_ZOOM_APP_SECRET",
                };
                // The outcome arrives in the onAuthenticationReturn callback, which completes the
                // task returned here.
                authService.SDKAuth(authParam);
                return authentication.Task;
            }

            MessageBox.Show("Unable to initialize ZOOM application runtime.");
            return Task.FromResult(false);
        }

        /// <summary>
        /// Groups the digits in fours from the right, with any shorter group first. For example,
        /// 123456789 becomes 1-2345-6789. With 8 digits, the first pass appends an empty string and
        /// no dash, which gives 1234-5678.
        /// </summary>
        private string FormatMeetingId(ulong meetingId)
        {
            StringBuilder sb = new StringBuilder();
            string text = meetingId.ToString();
            for (int start = 0, end = text.Length % 4; end <= text.Length; start = end, end += 4)
            {
                if (start != 0)
                    sb.Append('-');
                sb.Append(text.Substring(start, end - start));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses FormatMeetingId by removing the dashes: "1-2345-6789" gives 123456789.
        /// UInt64.Parse throws on text that is not a valid number.
        /// </summary>
        private ulong ParseMeetingId(string meetingId)
        {
            return UInt64.Parse(meetingId.Replace("-", string.Empty));
        }
    }
}
