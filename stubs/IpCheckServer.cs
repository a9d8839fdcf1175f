// Replacement for the IP check web service at the facilitator's pingTarget: HTTP on 127.0.0.1
// port 80, answering a GET with a page whose text after the first ':' up to the next '<' is the
// caller's address. Started in-process by what needs it.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class IpCheckServer
{
	static TcpListener listener;

	public static void Start()
	{
		if (listener != null)
			return;
		listener = new TcpListener(IPAddress.Loopback, 80);
		listener.Start();
		Task.Run(async () =>
		{
			while (true)
			{
				using (TcpClient caller = await listener.AcceptTcpClientAsync())
				{
					try
					{
						NetworkStream stream = caller.GetStream();
						await stream.ReadAsync(new byte[4096]);
						string address = ((IPEndPoint)caller.Client.RemoteEndPoint).Address.ToString();
						string page = "<html><head><title>Current IP Check</title></head><body>Current IP Address:" + address + "</body></html>";
						await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\n\r\n" + page));
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		});
	}
}
