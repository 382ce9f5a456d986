/*
 * Sends MethodName as a Unity message to the target, or broadcasts it, using Options. It can add
 * one argument of the chosen kind.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[ComponentDescription( Name = "Unity Message" )]
public class	ActionUnityMessage : ActionBase
{
	public enum	SendType				{ Send, Broadcast }
	public enum	ParameterType			{ None, Integer, Float, String, Object }
	
	public	SendType					HowToSend = SendType.Send;
	
	public	string						MethodName = string.Empty;
	
	/// <summary>
	/// With the default, a missing receiver method is silently ignored.
	/// </summary>
	public	SendMessageOptions			Options = SendMessageOptions.DontRequireReceiver;
	
	public	ParameterType				ParamType = ParameterType.None;
	
	public	int							IntParam = 0;
	
	public	string						StringParam = string.Empty;
	
	public	float						FloatParam = 0;
	
	public	Object						ObjectParam = null;
	
	
	protected override void				DoActionImpl( GameObject target )
											{
												if ( ParamType == ParameterType.None )
												{
													switch ( HowToSend )
													{
														case SendType.Send:			target.SendMessage( MethodName, Options ); break;
														// BroadcastMessage also reaches every child of the
														// target.
														case SendType.Broadcast:	target.BroadcastMessage( MethodName, Options ); break;
													}
												}
												else
												{
													object		param = null;
													
													switch ( ParamType )
													{
														case ParameterType.Integer:	param = IntParam; break;
														case ParameterType.Float:	param = FloatParam; break;
														case ParameterType.String:	param = StringParam; break;
														// Without an ObjectParam, this action's own object
														// is sent, so receivers get a non-null argument.
														case ParameterType.Object:	param = ObjectParam == null ? gameObject : ObjectParam; break;
													}
													
													// Nothing is sent when the chosen value is null, for
													// example a null StringParam.
													if ( param != null )
													{
														switch ( HowToSend )
														{
															case SendType.Send:			target.SendMessage( MethodName, param, Options ); break;
															case SendType.Broadcast:	target.BroadcastMessage( MethodName, param, Options ); break;
														}
													}
												}
											}
}
