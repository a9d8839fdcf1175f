/*
 * Abstract base for a network session. Subclasses start and close the session and send string data
 * to a named method on a component. This base class holds the session mode and the connection flag
 * that subclasses update.
 */
using UnityEngine;

public abstract class NetConnection : MonoBehaviour
{
	public enum SessionMode
	{
		Client,
		Server,
		OnlineAutoMatch,
		OnlineInvite,
	}

	protected SessionMode _sessionMode         = SessionMode.Client;
	protected bool        _isConnected         = false;
	
	public abstract bool   StartSession (SessionMode smode);
	public abstract void   CloseSession ();
	public abstract void   BlockIncomingConnections ();
	
	public virtual string  netID {get {return string.Empty;}}
	public virtual string  serverNetID {get {return string.Empty;}}
	
	public bool            isConnected {get {return _isConnected;}}
	/// <summary>
	/// Server status depends only on the mode, so a subclass that reassigns _sessionMode also
	/// changes isServer.
	/// </summary>
	public bool            isServer {get {return _sessionMode == SessionMode.Server;}}
	public SessionMode     sessionMode {get {return _sessionMode;}}
	
	public abstract void BroadcastMessageToEveryone( Component destObject, string functionName, string data, bool reliable );
	public abstract void SendMessageToServer		  ( Component destObject, string functionName, string data, bool reliable );
	public abstract void SendMessageToOthers         ( Component destObject, string functionName, string data, bool reliable );
}
