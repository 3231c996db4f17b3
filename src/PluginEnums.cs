using UnityEngine;
using System;


public enum AdroidActivityResultCodes
{
	/// <summary>
	/// Follows Android's activity result codes: success is -1 and a plain cancel is 0, so a zero
	/// result means cancelled, not OK.
	/// </summary>
	RESULT_OK	= -1,
	RESULT_CANCELED	= 0,
	RESULT_FIRST_USER	=1
}

/// <summary>
/// Explicit values start at 1, so a default-initialised field (0) matches no size.
/// </summary>
public enum GADBannerSize
{
	BANNER = 1,
	SMART_BANNER = 2,
	FULL_BANNER = 3,
	LEADERBOARD = 4,
	MEDIUM_RECTANGLE = 5
}

public enum GADInAppResolution
{
    RESOLUTION_SUCCESS = 0,
    RESOLUTION_FAILURE = 1,
    RESOLUTION_INVALID_PRODUCT = 2,
    RESOLUTION_CANCELLED = 3,
}

public enum GPAchievementState
{
	STATE_UNLOCKED = 0,

	STATE_REVEALED = 1,

	STATE_HIDDEN = 2
}

public enum GPAchievementType
{
	TYPE_STANDARD = 0,

	TYPE_INCREMENTAL = 1
}

/// <summary>
/// The numbers run opposite to declaration order: TODAY is 0 and ALL_TIME is 2. Casts from int
/// depend on these values, not on member order.
/// </summary>
public enum GPBoardTimeSpan
{
	//Time span representing all time.

	ALL_TIME = 2,
	//Time span representing the past week.

	WEEK = 1,
	
	//Time span representing "today", which could be measured in different ways depending on the leaderboard time zone or server time zone settings.

	TODAY = 0
}

public enum GPCollectionType
{
	GLOBAL = 0,

	//Collection type representing a collection of top scores from your player's circles. This usually is used for scores from a game. However, it is also used for profile information such as age.

	FRIENDS = 1
}

public enum GPConnectionState
{
	STATE_UNCONFIGURED = 0,

	STATE_DISCONNECTED = 1,

	STATE_CONNECTING = 2,

	STATE_CONNECTED = 3
}

public enum GPGameRequestType
{
	//Type for gifts, which are items that a player would pass along to a friend that would enhance their friend's game experience in some way.
	TYPE_GIFT = 1,

	//Type for wishes, which are items that a player requests a friend to send along to them that would enhance their game experience in some way.
	TYPE_WISH = 2
}

public enum GPLogLevel
{
	VERBOSE = 0,

	INFO = 1,

	WARNING = 2,

	ERROR = 3
}

/// <summary>
/// The codes are not contiguous. They jump from 7 to 14 and then to 2000, so a range check over the
/// enum is not valid.
/// </summary>
public enum GP_AppStateStatusCodes
{
	STATUS_OK = 0,

	STATUS_INTERNAL_ERROR = 1,

	STATUS_CLIENT_RECONNECT_REQUIRED = 2,

	STATUS_NETWORK_ERROR_STALE_DATA = 3,

	STATUS_NETWORK_ERROR_NO_DATA = 4,

	STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5,

	STATUS_NETWORK_ERROR_OPERATION_FAILED = 6,


	STATUS_DEVELOPER_ERROR = 7,

	STATUS_INTERRUPTED = 14,

	STATUS_TIMEOUT = 15,


	STATUS_WRITE_OUT_OF_DATE_VERSION = 2000,

	STATUS_WRITE_SIZE_EXCEEDED = 2001,

	STATUS_STATE_KEY_NOT_FOUND = 2002,

	STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003
}

/// <summary>
/// The first three values mirror the Android result codes. The game-specific codes start at 10001.
/// </summary>
public enum GP_GamesActivityResultCodes
{
	RESULT_OK = -1,

	RESULT_CANCELED = 0,

	RESULT_FIRST_USER = 1,

	RESULT_RECONNECT_REQUIRED = 10001,

	RESULT_SIGN_IN_FAILED = 10002,

	RESULT_LICENSE_FAILED = 10003,

	RESULT_APP_MISCONFIGURED = 10004,

	RESULT_LEFT_ROOM = 10005,

	RESULT_NETWORK_FAILURE = 10006,

	RESULT_SEND_REQUEST_FAILED = 10007,


	RESULT_INVALID_ROOM = 10008
}

public enum GP_RTM_MessageType
{
	Reliable = 0,
	Unreliable = 1
}

public enum GP_RTM_PackageType
{
	RELIABLE = 0,

	UNRELIABLE = 1
}

public enum GP_RTM_ParticipantStatus
{
	STATUS_NOT_INVITED_YET = 0,

	STATUS_INVITED = 1,

	STATUS_JOINED = 2,

	STATUS_DECLINED = 3,

	STATUS_LEFT = 4,

	STATUS_FINISHED = 5,

	STATUS_UNRESPONSIVE = 6
}

public enum GP_RTM_RoomStatus
{
	/// <summary>
	/// The only negative member, so a signed comparison puts it below every real status.
	/// </summary>
	ROOM_VARIANT_DEFAULT = -1,

	ROOM_STATUS_INVITING = 0,

	ROOM_STATUS_AUTO_MATCHING = 1,

	ROOM_STATUS_CONNECTING = 2,

	ROOM_STATUS_ACTIVE = 3
}

/// <summary>
/// The numbers are not in declaration order: Female is 0 and Unknown is 2.
/// </summary>
public enum GoogleGenger
{
	Unknown = 2,
	Male = 1,
	Female = 0
}

/// <summary>
/// Implicit values 0 to 3 follow declaration order, so inserting a member renumbers every later
/// one.
/// </summary>
public enum InstaErrorCode
{
	NO_APPLICATION_INSTALLED,
	USER_CANCELLED,
	SYSTEM_VERSION_ERROR,
	INTERNAL_EXCEPTION
}


/// <summary>
/// Enum to tell position on the screen
/// </summary>
public enum ScreenPosition
{
	/// <summary>
	/// Implicit values run row by row, so index = row * 3 + column; for example, LowerMiddle = 2 *
	/// 3 + 1 = 7.
	/// </summary>
	UpperLeft,UpperMiddle,UpperRight,
	Left,Middle,Right,
	LowerLeft,LowerMiddle,LowerRight
}
