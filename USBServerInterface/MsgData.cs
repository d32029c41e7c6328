/*
 * Pairs a Client with a string payload, both set once in the constructor.
 */
namespace USBServerInterface
{
    public class MsgData
    {
		public MsgData(Client client, string data)
		{
			this.Client = client;
			this.Data = data;
		}

		public 	Client 		Client		{get; private set;}
		public 	string 		Data		{get; private set;}
	}
}
