/*
 * Checks two behaviours end to end. A failed texture load raises an error message box that stays
 * up until its OK button is clicked on a later frame. A TCP server session accepts connections on
 * the facilitator's game port until the session is closed.
 */
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class BuildTests
{
	[Fact]
	public void MissingTextureShowsErrorMessageBoxThatItsButtonCloses()
	{
		Assert.Null(PackedManager.LoadTexture(PackedManager.bundleGroups.TextureCups, "NoSuchCup"));
		MessageBox box = Scene.MessageBoxes().Single(b => b.message == "NoSuchCup");
		Assert.Equal(MessageBox.messageType.error, box.type);
		Assert.Equal("MenuScreen_PopupErrorBG", box.backgroundTexture.name);
		Assert.Equal("MenuScreen_PopupErrorButton", box.buttonTexture.name);
		// One frame with no click must leave the box in place, so its later removal can only come
		// from the button.
		Host.RunFrame();
		Assert.Contains(box, Scene.MessageBoxes());
		GUI.clicked = "OK";
		Host.RunFrame();
		Assert.DoesNotContain(box, Scene.MessageBoxes());
	}

	[Fact]
	public void NetServiceTcpServerListensOnTheAdvertisedPortUntilClosed()
	{
		Assert.True(NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Server));
		Assert.True(Network.isServer);
		using (TcpClient client = new TcpClient("127.0.0.1", MMRGameCenterFacilitator.GAME_PORT))
			Assert.True(client.Connected);
		NetService.CloseSession();
		Assert.False(Network.isServer);
		Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", MMRGameCenterFacilitator.GAME_PORT));
	}
}
