/*
 * Value types for the Cydelio mapping and navigation API. Enums name connection results,
 * aspect-ratio handling, image formats, shape kinds, speed-zone kinds, turn manoeuvres and routing
 * parameter keys. Plain structs carry positions, GPS fixes, route progress, turns, search matches,
 * hit-test results, tracked objects, mailbox messages and speed limits. The structs have public
 * fields and no behaviour, so callers fill and read them directly.
 */
using System;

namespace Cydelio
{
	/// <summary>
	/// Members take implicit values from 0 in declaration order, as in every enum here, so
	/// inserting or reordering members changes the number a stored or exchanged value stands for.
	/// </summary>
	public enum mvConnectStatus
	{ 
		mvCONNECT_WAITING, 
		mvCONNECT_CONNECTED, 
		mvCONNECT_LOGIN_ERROR, 
		mvCONNECT_SERVER_NOT_FOUND, 
		mvCONNECT_INVALID_KEY 
	}

	public enum mvAspectRatioAdjust 
	{ 
		mvASPECT_SHRINK, 
		mvASPECT_GROW, 
		mvASPECT_DONT_TOUCH 
	} // Adjust given bounds to preserve aspect ratio

	public enum mvImageFormat 
	{ 
		mvIMAGE_BITMAP, 
		mvIMAGE_JPEG, 
		mvIMAGE_PNG 
	}

	public enum mvPtType 
	{ 
		mvPT_POINT, 
		mvPT_LINE, 
		mvPT_POLYGON 
	}

	public enum mvSpeedZoneType
	{
		mvSPEED_ZONE_NORMAL,
		mvSPEED_ZONE_SCHOOL,
		mvSPEED_ZONE_TRUCK,
		mvSPEED_ZONE_VARIABLE,
		mvSPEED_ZONE_SHOPPING
	}

	/// <summary>
	/// TurnArrowRenderer gives an arrow image only to LEFT, RIGHT, STRAIGHT, VEER_LEFT, VEER_RIGHT
	/// and UTURN. Every other value, including NONE, UTURNPLANNED, the freeway exits and the
	/// destination cases, is drawn with no image.
	/// </summary>
	public enum mvNavigateTurnType
	{
		mvNAVTURN_NONE,
		mvNAVTURN_STRAIGHT,
		mvNAVTURN_LEFT,
		mvNAVTURN_RIGHT,
		mvNAVTURN_VEER_RIGHT,
		mvNAVTURN_VEER_LEFT,
		mvNAVTURN_UTURN,
		mvNAVTURN_UTURNPLANNED,
		mvNAVTURN_FREEWAYEXIT_LEFT,
		mvNAVTURN_FREEWAYEXIT_RIGHT,
		mvNAVTURN_DESTINATION_LEFT,
		mvNAVTURN_DESTINATION_RIGHT,
		mvNAVTURN_DESTINATION_STRAIGHT
	}

	public enum mvNavigateParamType
	{ 
		mvNAVPAR_NONE, 
		mvNAVPAR_TOLLS, 
		mvNAVPAR_TRAFFICLIGHT_PENALTY_MAJOR, 
		mvNAVPAR_TRAFFICLIGHT_PENALTY_MINOR, 
		mvNAVPAR_ROUNDABOUT, 
		mvNAVPAR_SPEED_FREEWAY, 
		mvNAVPAR_SPEED_HIGHWAY, 
		mvNAVPAR_SPEED_MAIN, 
		mvNAVPAR_SPEED_CONNECTOR, 
		mvNAVPAR_SPEED_CONNECTOR_MINOR, 
		mvNAVPAR_SPEED_MINOR, 
		mvNAVPAR_SPEED_LANEWAY, 
		mvNAVPAR_TURN_PENALTY_WEIGHT, 
		mvNAVPAR_TOLLS_SYDNEY_HARBOUR, 
		mvNAVPAR_RESTRICTED_ROADS, 
		mvNAVPAR_APPROX_DEST, 
		mvNAVPAR_FERRY, 
		mvNAVPAR_UTURN, 
		mvNAVPAR_GPSHEADING, 
		mvNAVPAR_RECALC_STRAIGHT_AHEAD_SECS, 
		mvNAVPAR_OFFROUTE_AVOID_DISTANCE_METRES, 
		mvNAVPAR_MINOR_ROADS_ARE_RESTRICTED, 
		mvNAVPAR_ALLOW_FERRY, 
		mvNAVPAR_ALLOW_TUNNEL, 
		mvNAVPAR_USE_AVERAGE_SPEEDS
	}

	/// <summary>
	/// Remaining distance is a whole number of metres, while remaining time is a double, so minutes
	/// can carry fractions.
	/// </summary>
	public struct mvRouteProgress
	{
		public int nMetresToDest;
		public double nMinsToDest;
		public bool bIsNewNextTurn;
		public int nNextTurnIndex;
		// Index of next turn the gps is approaching the turn
		//   0 = next incoming turn
		//   1 = 2nd incoming turn and so on
		public mvTurn[] oNextTurns;
	}

	/// <summary>
	/// One manoeuvre on a route. TurnArrowRenderer builds its rounded distance label from
	/// nMetresFromLastTurn and picks its arrow image from eTurnType; it reads no other field.
	/// </summary>
	public struct mvTurn
	{
		public mvLatLongPos oPt;
		public mvNavigateTurnType eTurnType;
		public string sStreetName;
		public int nMetresFromLastTurn;
		public double nMinsFromLastTurn;
		public int nRoundaboutExitNum;
		public int nMetresInsideTunnel;
		public bool bAtTrafficLights;
		public bool bAtRoundabout;
		public bool bAtFerry;
	}

	public struct mvGPSPos
	{
		public mvLatLongPos oPt;
		public int nSpeedKMh;
		public int nHeading; // angle in degrees
		public int nAltitudeMetres;
	}

	public struct mvOptimisePos
	{
		public mvLatLongPos oPt;
		public int nOptimisedPos;
	}

	public struct mvTrackedObject
	{
		public int nID;
		public string sLabel;
		public DateTime dtDateTime;
		public mvGPSPos oGPSPt;
		public byte nStatus;
	}

	public struct mvHitTest
	{
		public int nDataSourceID;
		public string sLabel;
		public double nDistanceMetres;
		public string sShapeID;
		public mvLatLongPos oIntersectPt;
	}

	public struct mvShape
	{
		public mvLatLongPos[] oPts;
		public string sLabel;
		public string sShapeID;
	}

	/// <summary>
	/// Rectangle given by two opposite latitude/longitude corners rather than by an origin and a
	/// size.
	/// </summary>
	public struct mvLatLongRect
	{
		public mvLatLongPos oTopLeft;
		public mvLatLongPos oBottomRight;
	}

	public struct mvPOIType
	{
		public int nType;
		public string sName;
		public int nNumEntries;
	}

	public struct mvPOIMatch
	{
		public int nType;
		public string sName;
		public string sLocality;
		public string sState;
		public int nRank;
		public mvLatLongPos oPt;
	}

	public struct mvCrossStreet
	{
		public mvLatLongPos oCrossStreetPt;
	}

	public struct mvAddressMatch
	{
		public string sPrefix;
		public string sNumber;
		public string sStreetName;
		public string sStreetType;
		public string sLocality;
		public string sState;
		public int nRank;
		public mvLatLongPos oPt;
	}

	public struct mvDistMatrixCell
	{
		public int nDistMetres;
	}

	public struct mvMailboxMsg
	{
		public int nMsgType;
		public string sText;
		public DateTime dtDateTime;
		public int nSenderID;
	}

	public struct mvSpeedZone
	{
		public int nSpeedLimitKMh;
		public mvSpeedZoneType eSpeedZoneType;
	};
}
