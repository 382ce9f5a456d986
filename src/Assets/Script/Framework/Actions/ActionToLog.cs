/*
 * When triggered, writes Text to the log together with the object the action is applied to.
 */
using UnityEngine;

[ComponentDescription( Name = "Text to Log" )]
public class	ActionToLog : ActionBase
{
	public	string					Text = "text";
	
	
	protected override void			DoActionImpl( GameObject sender )
										{
											Logs.Log( "from '{0}': '{1}'", sender, Text );
										}
}
