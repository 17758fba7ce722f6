// Stands in for the Zoom meeting SDK's .NET wrapper (ZOOM_SDK_DOTNET_WRAP): sign-in, meeting, pre-meeting and
// share services kept in memory, reporting back through the registered callbacks on the caller's thread.
// A member with two spellings is one member under both.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace ZOOM_SDK_DOTNET_WRAP
{
    public enum SDKError { SDKERR_SUCCESS, SDKERR_INVALID_PARAMETER }
    public enum AuthResult { AUTHRET_SUCCESS }
    public enum LOGINSTATUS { LOGIN_SUCCESS, LOGIN_FAILED }
    public enum LoginType { LoginType_Email }
    public enum SDKUserType { SDK_UT_NORMALUSER }
    public enum LeaveMeetingCmd { END_MEETING }
    public enum MeetingStatus
    {
        Meeting_Status_InMeeting, Meeting_Status_Ended,
        MEETING_STATUS_INMEETING = Meeting_Status_InMeeting, MEETING_STATUS_ENDED = Meeting_Status_Ended,
    }
    public enum PreMeetingAPIResult { PMAPI_SUCCESS, PREMETAPIRET_SUCCESS = PMAPI_SUCCESS }
    public enum SharingStatus { Sharing_Self_Send_Begin, Sharing_Self_Send_End }
    public enum ShareType { ShareType_Application, SHARE_TYPE_AS = ShareType_Application }

    public struct HWNDDotNet { public uint value; }
    public struct WndPosition { public int left, top; public HWNDDotNet hParent; }
    public struct InitParam { public string web_domain, sdk_dll_path; }
    public struct AuthParam { public string appKey, appSecret; }
    public struct LoginParam4Email { public string userName, password; public bool bRememberMe; }
    public struct LoginParam { public LoginType loginType; public LoginParam4Email emailLogin; }
    public struct StartParam4NormalUser { public bool isVideoOff; }
    public struct StartParam { public SDKUserType userType; public StartParam4NormalUser normaluserStart; }
    public struct JoinParam4NormalUser { public ulong meetingNumber; public string psw, userName; public bool isVideoOff; }
    public struct JoinParam { public SDKUserType userType; public JoinParam4NormalUser normaluserJoin; }
    public struct ShareInfo { public ShareType eShareType; public HWNDDotNet hwndSharedApp; }

    public interface IAccountInfo { string GetDisplayName(); }

    public interface IAuthServiceDotNetWrap
    {
        void Add_CB_onAuthenticationReturn(Action<AuthResult> cb);
        void Add_CB_onLoginRet(Action<LOGINSTATUS, IAccountInfo, object> cb);
        SDKError SDKAuth(AuthParam param);
        SDKError Login(LoginParam param, object context);
        SDKError LogOut();
        IAccountInfo GetAccountInfo();
    }

    public interface IMeetingShareControllerDotNetWrap
    {
        void Add_CB_onSharingStatus(Action<SharingStatus, uint> cb);
        void Add_CB_onShareContentNotification(Action<ValueType> cb);
        SDKError StartAppShare(HWNDDotNet hwndSharedApp);
    }

    public static class MeetingShareControllerExtensions
    {
        // The handler spelled with ShareInfo; as an extension it is picked only where the ValueType one does not fit.
        public static void Add_CB_onShareContentNotification(this IMeetingShareControllerDotNetWrap controller, Action<ShareInfo> cb)
            => controller.Add_CB_onShareContentNotification(info => cb((ShareInfo)info));
    }

    public interface IMeetingServiceDotNetWrap
    {
        void Add_CB_onMeetingStatusChanged(Action<MeetingStatus, int> cb);
        SDKError Start(StartParam param);
        SDKError Join(JoinParam param);
        SDKError Leave(LeaveMeetingCmd cmd);
        IMeetingShareControllerDotNetWrap GetMeetingShareController();
    }

    public interface IQueryMeetingItemDateInfoHelperDotNetWrap { DateTime? GetCurrentStartTime(); }
    public interface IQueryMeetingItemMeetingOptionHelperDotNetWrap { string GetMeetingTopic(); }
    public interface IMeetingItemInfoDotNetWrap : IQueryMeetingItemDateInfoHelperDotNetWrap, IQueryMeetingItemMeetingOptionHelperDotNetWrap
    {
        bool IsPMI();
        ulong GetMeetingId();
    }

    public interface IPreMeetingServiceDotNetWrap
    {
        void Add_CB_onScheduleOrEditMeeting(Action<PreMeetingAPIResult, ulong> cb);
        void Add_CB_onListMeeting(Action<PreMeetingAPIResult, ulong[]> cb);
        SDKError ListMeeting();
        IMeetingItemInfoDotNetWrap GetMeetingItem(ulong meetingUniqueId);
        SDKError ScheduleMeeting(WndPosition position);
        SDKError EditMeeting(WndPosition position, ulong meetingUniqueId);
    }

    public sealed class CZoomSDKeDotNetWrap
    {
        public static CZoomSDKeDotNetWrap Instance { get; } = new CZoomSDKeDotNetWrap();

        private ZoomServices services;

        /// <summary>
        /// The paths and domain in the parameter are ignored and no native SDK is loaded, unlike
        /// the Zoom SDK, which initializes its native libraries from them.
        /// </summary>
        public SDKError Initialize(InitParam param)
        {
            services = new ZoomServices();
            return SDKError.SDKERR_SUCCESS;
        }

        public SDKError CleanUp()
        {
            services = null;
            return SDKError.SDKERR_SUCCESS;
        }

        public SDKError InitializePreMeetingService() => SDKError.SDKERR_SUCCESS;
        public IAuthServiceDotNetWrap GetAuthServiceWrap() => services;
        public IMeetingServiceDotNetWrap GetMeetingServiceWrap() => services;
        public IPreMeetingServiceDotNetWrap GetPreMeetingServiceWrap() => services;
    }

    internal class ZoomMeetingItem : IMeetingItemInfoDotNetWrap
    {
        public ulong Id;
        public string Topic;
        public DateTime? StartTime;

        public bool IsPMI() => StartTime == null;
        public ulong GetMeetingId() => Id;
        public DateTime? GetCurrentStartTime() => StartTime;
        public string GetMeetingTopic() => Topic;
    }

    // One object serves every service of an initialized SDK; meetings are kept per signed-in account.
    internal class ZoomServices : IAuthServiceDotNetWrap, IAccountInfo, IMeetingServiceDotNetWrap, IPreMeetingServiceDotNetWrap, IMeetingShareControllerDotNetWrap
    {
        private const uint SelfUserId = 1;
        private readonly Random random = new Random();
        private readonly Dictionary<string, List<ZoomMeetingItem>> accounts = new Dictionary<string, List<ZoomMeetingItem>>();
        private string userName;
        private List<ZoomMeetingItem> meetings;
        private bool inMeeting, sharing;

        private Action<AuthResult> onAuthenticationReturn;
        private Action<LOGINSTATUS, IAccountInfo, object> onLoginRet;
        private Action<MeetingStatus, int> onMeetingStatusChanged;
        private Action<PreMeetingAPIResult, ulong> onScheduleOrEditMeeting;
        private Action<PreMeetingAPIResult, ulong[]> onListMeeting;
        private Action<SharingStatus, uint> onSharingStatus;
        private Action<ValueType> onShareContentNotification;

        public void Add_CB_onAuthenticationReturn(Action<AuthResult> cb) => onAuthenticationReturn += cb;
        public void Add_CB_onLoginRet(Action<LOGINSTATUS, IAccountInfo, object> cb) => onLoginRet += cb;
        public void Add_CB_onMeetingStatusChanged(Action<MeetingStatus, int> cb) => onMeetingStatusChanged += cb;
        public void Add_CB_onScheduleOrEditMeeting(Action<PreMeetingAPIResult, ulong> cb) => onScheduleOrEditMeeting += cb;
        public void Add_CB_onListMeeting(Action<PreMeetingAPIResult, ulong[]> cb) => onListMeeting += cb;
        public void Add_CB_onSharingStatus(Action<SharingStatus, uint> cb) => onSharingStatus += cb;
        public void Add_CB_onShareContentNotification(Action<ValueType> cb) => onShareContentNotification += cb;

        /// <summary>
        /// The key and secret are not checked, and success is reported through the callback before
        /// this call returns; the Zoom SDK verifies them with Zoom's service and reports the result
        /// later.
        /// </summary>
        public SDKError SDKAuth(AuthParam param)
        {
            onAuthenticationReturn?.Invoke(AuthResult.AUTHRET_SUCCESS);
            return SDKError.SDKERR_SUCCESS;
        }

        /// <summary>
        /// Any non-empty user name and password sign in here, unlike the Zoom SDK, which checks
        /// them against the Zoom account.
        /// </summary>
        public SDKError Login(LoginParam param, object context)
        {
            LoginParam4Email login = param.emailLogin;
            if (string.IsNullOrEmpty(login.userName) || string.IsNullOrEmpty(login.password))
            {
                onLoginRet?.Invoke(LOGINSTATUS.LOGIN_FAILED, null, context);
                return SDKError.SDKERR_SUCCESS;
            }
            userName = login.userName;
            // A new account gets its personal meeting, the one meeting without a start time.
            if (!accounts.TryGetValue(userName, out meetings))
                accounts[userName] = meetings = new List<ZoomMeetingItem> { new ZoomMeetingItem { Id = NewMeetingId(), Topic = "Personal Meeting Room" } };
            onLoginRet?.Invoke(LOGINSTATUS.LOGIN_SUCCESS, this, context);
            return SDKError.SDKERR_SUCCESS;
        }

        public SDKError LogOut()
        {
            userName = null;
            // The account's meeting list stays in place after Logout and still answers lookups.
            return SDKError.SDKERR_SUCCESS;
        }

        public IAccountInfo GetAccountInfo() => userName == null ? null : this;
        public string GetDisplayName() => userName;

        public SDKError Start(StartParam param) => Enter();
        // There is no meeting 0: joining it enters nothing and reports nothing.
        public SDKError Join(JoinParam param) => param.normaluserJoin.meetingNumber == 0 ? SDKError.SDKERR_INVALID_PARAMETER : Enter();

        private SDKError Enter()
        {
            inMeeting = true;
            // Reported from the dispatcher once the call has returned, not during it.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (inMeeting)
                    onMeetingStatusChanged?.Invoke(MeetingStatus.Meeting_Status_InMeeting, 0);
            }));
            return SDKError.SDKERR_SUCCESS;
        }

        public SDKError Leave(LeaveMeetingCmd cmd)
        {
            if (sharing)
            {
                sharing = false;
                onSharingStatus?.Invoke(SharingStatus.Sharing_Self_Send_End, SelfUserId);
            }
            if (inMeeting)
            {
                inMeeting = false;
                onMeetingStatusChanged?.Invoke(MeetingStatus.Meeting_Status_Ended, 0);
            }
            return SDKError.SDKERR_SUCCESS;
        }

        public IMeetingShareControllerDotNetWrap GetMeetingShareController() => this;

        /// <summary>
        /// Nothing is captured or sent, and no meeting needs to be in progress; only the begin
        /// status and the share notification are raised, during the call.
        /// </summary>
        public SDKError StartAppShare(HWNDDotNet hwndSharedApp)
        {
            sharing = true;
            onSharingStatus?.Invoke(SharingStatus.Sharing_Self_Send_Begin, SelfUserId);
            onShareContentNotification?.Invoke(new ShareInfo { eShareType = ShareType.ShareType_Application, hwndSharedApp = hwndSharedApp });
            return SDKError.SDKERR_SUCCESS;
        }

        /// <summary>
        /// The list is answered from memory before this call returns, unlike the Zoom SDK, which
        /// fetches it from Zoom's service and calls back later.
        /// </summary>
        public SDKError ListMeeting()
        {
            onListMeeting?.Invoke(PreMeetingAPIResult.PMAPI_SUCCESS, meetings.Select(m => m.Id).ToArray());
            return SDKError.SDKERR_SUCCESS;
        }

        public IMeetingItemInfoDotNetWrap GetMeetingItem(ulong meetingUniqueId) => meetings.FirstOrDefault(m => m.Id == meetingUniqueId);

        // A scheduled meeting starts at the next full hour, in local time.
        public SDKError ScheduleMeeting(WndPosition position)
        {
            // No schedule window opens and the position is ignored; the Zoom SDK shows its
            // scheduling dialog and reports once the user completes it.
            DateTime now = DateTime.Now;
            ZoomMeetingItem item = new ZoomMeetingItem
            {
                Id = NewMeetingId(),
                Topic = userName + "'s Meeting " + meetings.Count,
                StartTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Local).AddHours(1),
            };
            meetings.Add(item);
            onScheduleOrEditMeeting?.Invoke(PreMeetingAPIResult.PMAPI_SUCCESS, item.Id);
            return SDKError.SDKERR_SUCCESS;
        }

        /// <summary>
        /// Nothing is shown or changed and success is reported at once, unlike the Zoom SDK, which
        /// opens its edit dialog for that meeting.
        /// </summary>
        public SDKError EditMeeting(WndPosition position, ulong meetingUniqueId)
        {
            onScheduleOrEditMeeting?.Invoke(PreMeetingAPIResult.PMAPI_SUCCESS, meetingUniqueId);
            return SDKError.SDKERR_SUCCESS;
        }

        // Ten-digit meeting numbers.
        private ulong NewMeetingId() => 1000000000UL + (ulong)random.Next(int.MaxValue);
    }
}
