/*
 * A view model that drives the Zoom SDK: initialization, app authentication, email login, listing,
 * scheduling and editing meetings, starting or joining them, and sharing the main window.
 * OpenMyMeeting is the entry path: it awaits InitializeAsync, then LoginAsync, then fetches the
 * meeting and pre-meeting services, registers their callbacks once, requests the meeting list and
 * shows a modal meeting dialog bound to this object. The other commands assume those services were
 * obtained through that path. SDK callbacks fill MeetingItems and set InMeeting and IsSharing. The
 * isHost flag set when starting or joining decides whether sharing starts automatically once the
 * meeting status reaches in-meeting.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Expression = System.Linq.Expressions.Expression;

using ZOOM_SDK_DOTNET_WRAP;

using Common;

namespace VisualPresenter
{
    public class ZoomAppController : ViewModelBase
    {
        /// <summary>
        /// Becomes true only when the SDK reports successful authentication; until then each open
        /// attempts authentication again.
        /// </summary>
        bool isInitialized = false;
        /// <summary>
        /// Replaced on every authentication attempt and completed by the authentication callback.
        /// </summary>
        TaskCompletionSource<bool> authentication;
        /// <summary>
        /// True after starting a meeting, false after joining one; read when the meeting status
        /// turns to in-meeting.
        /// </summary>
        bool isHost = false;

        IAuthServiceDotNetWrap authService;
        IMeetingServiceDotNetWrap meetingService;
        IPreMeetingServiceDotNetWrap preMeetingService;
        /// <summary>
        /// Fetched lazily on the first StartSharing call.
        /// </summary>
        IMeetingShareControllerDotNetWrap meetingShareController;

        public MainWindow MainController { get; set; }
        public ObservableCollection<MeetingItem> MeetingItems { get; } = new ObservableCollection<MeetingItem>();

        /// <summary>
        /// Backing fields; the properties raise change notifications through SetField using the
        /// literal property names.
        /// </summary>
        bool _inMeeting, _isSharing, _isLoggedIn;
        public bool InMeeting
        {
            get { return _inMeeting; }
            set { SetField(ref _inMeeting, value, "InMeeting"); }
        }
        public bool IsSharing
        {
            get { return _isSharing; }
            set { SetField(ref _isSharing, value, "IsSharing"); }
        }
        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set { SetField(ref _isLoggedIn, value, "IsLoggedIn"); }
        }

        string _userName, _meetingId;
        public string UserName
        {
            get { return _userName; }
            set { SetField(ref _userName, value, "UserName"); }
        }
        public string MeetingId
        {
            get { return _meetingId; }
            set { SetField(ref _meetingId, value, "MeetingId"); }
        }

        /// <summary>
        /// Each getter builds a new RelayCommand, so commands are not cached.
        /// </summary>
        public ICommand ZoomOpenCommand
        {
            get
            {
                return new RelayCommand(p => OpenMyMeeting());
            }
        }

        public ICommand ZoomStartNewMeetingCommand
        {
            get
            {
                return new RelayCommand(p => StartNewMeeting());
            }
        }
        public ICommand ZoomStartMeetingCommand
        {
            get
            {
                // The parameter string is reduced to its digits, so a dashed id from the list such
                // as 123-456-7890 becomes 1234567890.
                return new RelayCommand(p => StartMeeting(ParseMeetingId((string)p)));
            }
        }
        public ICommand ZoomJoinMeetingCommand
        {
            get
            {
                // The id and name come from the bound fields and the password from the PasswordBox
                // passed as the parameter; the command is enabled only while MeetingId is
                // non-empty.
                return new RelayCommand(p => JoinMeeting(ParseMeetingId(_meetingId), ((PasswordBox)p).Password, _userName), p => !string.IsNullOrEmpty(_meetingId));
            }
        }
        public ICommand ZoomEditCommand
        {
            get
            {
                return new RelayCommand(p => EditMeeting(ParseMeetingId((string)p)));
            }
        }
        public ICommand ZoomEndCommand
        {
            get
            {
                return new RelayCommand(p => EndMeeting());
            }
        }
        public ICommand ZoomSharingCommand
        {
            get
            {
                return new RelayCommand(p => StartSharing());
            }
        }
        public ICommand ZoomScheduleCommand
        {
            get
            {
                return new RelayCommand(p => ScheduleMeeting());
            }
        }
        public ICommand ZoomLogoutCommand
        {
            get
            {
                return new RelayCommand(p => Logout());
            }
        }

        /// <summary>
        /// Leaves any meeting and signs out before SDK cleanup, also after a failed authentication;
        /// nothing happens if the SDK never initialized.
        /// </summary>
        public void Cleanup()
        {
            if (authService != null)
            {
                Logout();
                CZoomSDKeDotNetWrap.Instance.CleanUp();
            }
        }

        #region Private Methods
        
        async void OpenMyMeeting()
        {
            // Login is attempted only after initialization succeeds, and the dialog opens only if
            // both succeed.
            if (await InitializeAsync() && await LoginAsync())
            {
                // Services are fetched and callbacks added only once, so reopening does not
                // register duplicate handlers.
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
                // The result arrives asynchronously through OnListMeeting.
                preMeetingService.ListMeeting();

                // Fields are set directly without notification, before the view is created, so its
                // bindings read these values when it loads.
                _userName = authService.GetAccountInfo().GetDisplayName();
                _meetingId = string.Empty;

                ZoomMeetingView view = new ZoomMeetingView() { Owner = MainController, DataContext = this };
                view.ShowDialog();
            }
        }

        void StartNewMeeting()
        {
            // The second camera is closed before the meeting starts; the meeting starts with video
            // on and marks this user as host.
            this.MainController.CloseSecondCamera();

            StartParam param = new StartParam();
            param.userType = SDKUserType.SDK_UT_NORMALUSER;
            param.normaluserStart.isVideoOff = false;
            meetingService.Start(param);
            isHost = true;
        }

        void StartMeeting(ulong meetingId)
        {
            this.MainController.CloseSecondCamera();

            // A scheduled meeting is entered by joining its number from the pre-meeting item, and
            // isHost is still set so sharing starts automatically.
            var info = preMeetingService.GetMeetingItem(meetingId);

            JoinParam param = new JoinParam();
            param.userType = SDKUserType.SDK_UT_NORMALUSER;
            param.normaluserJoin.meetingNumber = info.GetMeetingId();
            param.normaluserJoin.isVideoOff = false;
            meetingService.Join(param);
            isHost = true;
        }

        void JoinMeeting(ulong meetingId, string password, string userName)
        {
            this.MainController.CloseSecondCamera();

            // Joins as a participant with video off; isHost is false, so no automatic share
            // follows.
            JoinParam param = new JoinParam();
            param.userType = SDKUserType.SDK_UT_NORMALUSER;
            param.normaluserJoin.meetingNumber = meetingId;
            param.normaluserJoin.psw = password;
            param.normaluserJoin.userName = userName;
            param.normaluserJoin.isVideoOff = true;
            meetingService.Join(param);
            isHost = false;
        }

        void ScheduleMeeting()
        {
            WndPosition wndPosition = new WndPosition();
            wndPosition.left = 300;
            wndPosition.top = 200;
            // The dialog is placed at (300, 200) with the application's main window handle, cast
            // to uint, as its parent.
            wndPosition.hParent = new HWNDDotNet() { value = (uint)(new WindowInteropHelper(Application.Current.MainWindow).Handle) };

            preMeetingService.ScheduleMeeting(wndPosition);
        }

        void EditMeeting(ulong meetingId)
        {
            WndPosition wndPosition = new WndPosition();
            wndPosition.left = 300;
            wndPosition.top = 200;
            wndPosition.hParent = new HWNDDotNet() { value = (uint)(new WindowInteropHelper(Application.Current.MainWindow).Handle) };

            preMeetingService.EditMeeting(wndPosition, meetingId);
        }

        void EndMeeting()
        {
            // Ending is ignored when no meeting is active.
            if (this.InMeeting)
                meetingService.Leave(LeaveMeetingCmd.END_MEETING);
        }

        void Logout()
        {
            // Any active meeting is ended before signing out.
            if (this.InMeeting)
                meetingService.Leave(LeaveMeetingCmd.END_MEETING);

            if(this.IsLoggedIn)
            {
                authService.LogOut();
                this.IsLoggedIn = false;
            }
        }

        void StartSharing()
        {
            // The share controller is fetched and its callbacks added only once.
            if (meetingShareController == null)
            {
                meetingShareController = meetingService.GetMeetingShareController();
                meetingShareController.Add_CB_onSharingStatus(OnSharingStatusChanged);
                meetingShareController.Add_CB_onShareContentNotification(OnShareContentNotification);

            }
            // The application's own main window is shared, its handle reduced to 32 bits for the
            // SDK.
            IntPtr windowHandle = (new WindowInteropHelper(Application.Current.MainWindow)).Handle;
            HWNDDotNet hwnd = new HWNDDotNet() { value = (uint)(windowHandle.ToInt32()) };
            meetingShareController.StartAppShare(hwnd);
        }


        #region ZOOM Callback Handlers
        void OnListMeeting(PreMeetingAPIResult result, ulong[] listMeetings)
        {
            // On failure the previous list stays; on success it is rebuilt from the returned ids.
            if (result == PreMeetingAPIResult.PMAPI_SUCCESS)
            {
                this.MeetingItems.Clear();

                foreach (var uid in listMeetings)
                {
                    IMeetingItemInfoDotNetWrap itemInfo = preMeetingService.GetMeetingItem(uid);
                    // The personal meeting has no start time and is always marked active.
                    if (itemInfo.IsPMI())
                    {
                        MeetingItems.Add(new MeetingItem()
                        {
                            Id = FormatMeetingId(uid),
                            Topic = "Personal Meeting",
                            IsActive = true
                        });
                    }
                    else
                    {
                        // The item is cast to the date and option helper interfaces, and the start
                        // time is read through Value; it is shown in local time as month/day/year
                        // with a 12-hour clock, and it is active while that start lies in the
                        // future.
                        var time = (itemInfo as IQueryMeetingItemDateInfoHelperDotNetWrap).GetCurrentStartTime();
                        MeetingItems.Add(new MeetingItem()
                        {
                            Id = FormatMeetingId(uid),
                            Topic = (itemInfo as IQueryMeetingItemMeetingOptionHelperDotNetWrap).GetMeetingTopic(),
                            Time = time.Value.ToLocalTime().ToString("MM/dd/yyyy hh:mm tt"),
                            IsActive = time.Value.ToLocalTime() > DateTime.Now,
                        });
                    }
                }
            }
        }
        void OnScheduleOrEditMeeting(PreMeetingAPIResult result, ulong meetingUniqueId)
        {
            // After a successful schedule or edit the list is requested again, so it refreshes
            // through OnListMeeting.
            if (result == PreMeetingAPIResult.PMAPI_SUCCESS)
                preMeetingService.ListMeeting();
        }
        void OnSharingStatusChanged(SharingStatus status, uint userId)
        {
            switch (status)
            {
                case SharingStatus.Sharing_Self_Send_Begin:
                    // My content sharing starts.
                    break;
                // Only the end of this user's own share clears IsSharing; setting it true is left
                // to OnShareContentNotification.
                case SharingStatus.Sharing_Self_Send_End:
                    // My content sharing ends.
                    this.IsSharing = false;
                    break;
            }
        }
        void OnShareContentNotification(ShareInfo param)
        {
            int windowHandle = (new WindowInteropHelper(Application.Current.MainWindow)).Handle.ToInt32();
            // IsSharing is true only when the shared content is an application whose window handle
            // matches the main window's; any other share sets it false.
            this.IsSharing = param.eShareType == ShareType.ShareType_Application && (int)param.hwndSharedApp.value == windowHandle;
        }
        void OnMeetingStatusChanged(MeetingStatus status, int result)
        {
            switch (status)
            {
                // Entering a meeting as host starts sharing automatically; statuses other than
                // in-meeting and ended are ignored.
                case MeetingStatus.Meeting_Status_InMeeting:
                    this.InMeeting = true;
                    if (isHost)
                        StartSharing();
                    break;
                case MeetingStatus.Meeting_Status_Ended:
                    this.InMeeting = false;
                    break;
            }
        }
        #endregion

        #region Async Initialization Helpers
        Task<bool> LoginAsync()
        {
            // Returns at once when already logged in; a cancelled dialog yields false.
            if (IsLoggedIn)
                return Task.FromResult(true);

            // Show login in popup and call authService.Login if username is not empty.
            ZoomLogin loginDlg = new ZoomLogin() { Owner = MainController };
            // Saved credentials for a fixed target in the local credential store prefill the
            // dialog.
            CredentialManagement.Credential credential = new CredentialManagement.Credential()
            {
                Target = "QuadeRia Flex11/Zoom",
                PersistanceType = CredentialManagement.PersistanceType.LocalComputer
            };
            if (credential.Load())
            {
                loginDlg.Email = credential.Username;
                loginDlg.Password = credential.Password;
            }

            if (loginDlg.ShowDialog() == true)
            {
                // Credentials are saved back when the dialog is accepted, before the login result
                // is known.
                credential.Username = loginDlg.Email;
                credential.Password = loginDlg.Password;
                credential.Save();

                var tcs = new TaskCompletionSource<bool>();

                // The completion action travels as the login context; the login callback in
                // InitializeAsync casts it back and calls it with the outcome.
                Action<bool> action = (bool result) =>
                {
                    tcs.SetResult(result);
                };

                LoginParam param = new LoginParam();
                param.loginType = LoginType.LoginType_Email;
                param.emailLogin.userName = loginDlg.Email;
                param.emailLogin.password = loginDlg.Password;
                param.emailLogin.bRememberMe = false;
                // Statuses other than success or failure do not call the action, so the task stays
                // pending until one of them arrives.
                authService.Login(param, action);

                return tcs.Task;
            }
            return Task.FromResult(false);
        }


        /// <summary>
        /// Completes when SDK authentication reports back; isInitialized is set only on success, so
        /// a failure asks for authentication again next time. The SDK is initialized and the
        /// callbacks registered once.
        /// </summary>
        Task<bool> InitializeAsync()
        {
            if (isInitialized)
                return Task.FromResult(true);

            InitParam param = new InitParam();
            param.web_domain = "https://zoom.us";
            param.sdk_dll_path = AppDomain.CurrentDomain.BaseDirectory + "ZoomRuntime\\";
            // An existing authService means the SDK was initialized on an earlier attempt whose
            // authentication failed, so only authentication runs again.
            var initialResult = authService != null ? SDKError.SDKERR_SUCCESS : CZoomSDKeDotNetWrap.Instance.Initialize(param);
            if (initialResult == SDKError.SDKERR_SUCCESS)
            {
                // The callbacks registered below read this field rather than a local, so they
                // complete the latest attempt's task.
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

                    // The login callback reports through the Action passed as context by
                    // LoginAsync and sets IsLoggedIn on success.
                    authService.Add_CB_onLoginRet((LOGINSTATUS status, IAccountInfo account, Object context) =>
                    {
                        if (status == LOGINSTATUS.LOGIN_SUCCESS)
                        {
                            this.IsLoggedIn = true;
                            ((Action<bool>)context)(true);
                        }
                        else if (status == LOGINSTATUS.LOGIN_FAILED)
                        {
                            MessageBox.Show("Invalid ZOOM user name or password.");
                            ((Action<bool>)context)(false);
                        }
                    });
                }

                var authParam = new AuthParam();
                authParam.appKey = "YOUR_ZOOM_SDK_APP_KEY";
                authParam.appSecret = "YOUR_ZOOM_SDK_APP_SECRET";

                authService.SDKAuth(authParam);

                return authentication.Task;
            }
            else
            {
                MessageBox.Show("Unable to initialize ZOOM application runtime.");
            }
            return Task.FromResult(false);
        }

        #endregion

        #region Helpers

        string FormatMeetingId(ulong meetingId)
        {
            var s = meetingId.ToString();
            // Splits the digits into the first three, a middle part and the last four, so
            // 1234567890 becomes 123-456-7890; the id needs at least seven digits.
            var part1 = s.Substring(0, 3);
            var part2 = s.Substring(3, s.Length - 7);
            var part3 = s.Substring(s.Length - 4);
            return string.Format("{0}-{1}-{2}", part1, part2, part3);
        }

        ulong ParseMeetingId(string meetingId)
        {
            try
            {
                // Non-digits are stripped before parsing; an empty, null or too large input is
                // caught and yields 0.
                return ulong.Parse(Regex.Replace(meetingId, @"\D+", ""));
            }
            catch { }
            return 0;
        }
        #endregion


        #endregion
    }
}
