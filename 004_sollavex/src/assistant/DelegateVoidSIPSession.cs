/*
 * A callback type that takes one SIPSession and returns nothing.
 */
namespace sollavex.assistant
{
	public delegate void DelegateVoidSIPSession(sollavex.sip.SIPSession sess);
}
