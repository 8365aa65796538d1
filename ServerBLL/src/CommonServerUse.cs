/*
 * Relays each string a remote client passes to Say to every handler on one static event, which all
 * instances share.
 */
using System;
using ICommon;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;


namespace ServerBLL
{
    public class CommonServerUse : MarshalByRefObject, IShare
    {
        public static event OnChangeHander OnChange;

        public void Say(string msg)
        {
            // With no subscribers, the message is dropped.
            if (OnChange != null)
            {
                OnChange(msg);
            }
        }
    }
}
