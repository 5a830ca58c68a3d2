using UnityEngine;

namespace PubNubMessaging.Core {
	/// <summary>
	/// The PubnubErrorSeverity is for the enabling the console errors
	/// </summary>
	public enum PubnubErrorSeverity
	{
		/// <summary>
		/// Starts at 1, so a default value of 0 matches no member.
		/// </summary>
		Critical = 1, 
		Warn = 2,
		Info = 3
	}
	
	/// <summary>
	/// The CurrentRequestType keeps track of what type of request is currently active
	/// </summary>
	public enum CurrentRequestType 
	{
		/// <summary>
		/// Heartbeat is 0, the value of an unset request type.
		/// </summary>
		Heartbeat, PresenceHeartbeat, Subscribe, NonSubscribe
	}
	
	/// <summary>
	/// The CallbackType keeps track of what type of request is being called back
	/// </summary>
	public enum CallbackType { Success, Message, Connect, Error, Disconnect, Wildcard }

	/// <summary>
	/// The PubnubMessageSource is use for stubtest
	/// </summary>
	public enum PubnubMessageSource { Server, Client }

	/// <summary>
	/// The PushTypeService specifies the push notification service
	/// </summary>
	public enum PushTypeService { None, MPNS, WNS, GCM, APNS }

	//
	// Base interface for testing. Specify a TestClassName, TestCaseName and the EnableStubTest for running it locally
	//
	public interface IPubnubUnitTest
	{
		bool EnableStubTest {get;set;}
		string TestClassName {get;set;}
		string TestCaseName { get; set; }
	}
}
