/*
 * A list of clients that raises ClientListChanged after each Add or Remove made through this type,
 * passing the client as sender.
 */
using System;
using System.Collections.Generic;

namespace USBServerInterface
{
    public class ClientList : List<Client>
    {
        public event EventHandler ClientListChanged;

        /// <summary>
        /// No handler can be attached before the constructor runs, so this raise never fires.
        /// </summary>
        public ClientList() { if (ClientListChanged != null) ClientListChanged(null, null); }

        /// <summary>
        /// Because these methods hide the base ones with new, calls made through a
        /// List&lt;Client&gt; reference skip the event.
        /// </summary>
        public new void Add(Client item)
        {
            base.Add(item);
            if (ClientListChanged != null) ClientListChanged(item, null);
        }

        public new bool Remove(Client item)
        {
            bool r = base.Remove(item);
            if (ClientListChanged != null) ClientListChanged(item, null);
            return r;
        }
    }
}
