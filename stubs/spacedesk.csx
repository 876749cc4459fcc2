// Stand-in for the spacedesk display driver, which these machines lack. Run with Mono's csharp:
//   csharp -s spacedesk.csx N
// It marks clients 1..N connected the way the driver does, and any other client it finds
// disconnected: client k is "client<k>" (lower case, as Mono gives subkey names back), at
// 127.0.0.<k>, on VideoPresentTargetID k and on connector 16-k.
using Microsoft.Win32;

var clients = int.Parse(Environment.GetCommandLineArgs().Last());
var settings = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\datronicsoft\spacedesk");
var connectors = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\datronicsoft\spcdsk\ConnectorsAdapter0");
settings.SetValue("VideoWallEnabled", 1);
for (int k = 1; k <= clients; k++)
{
    var client = settings.CreateSubKey("client" + k);
    client.SetValue("ClientDescription", "spacedesk client 127.0.0." + k);
    client.CreateSubKey("Volatile").SetValue("VideoPresentTargetID", k);
    connectors.SetValue("Connector" + (16 - k) + "_ClientDeviceID", "client" + k);
}
foreach (var name in settings.GetSubKeyNames().Where(n => n.StartsWith("client")))
{
    var connected = int.Parse(name.Substring("client".Length)) <= clients;
    settings.OpenSubKey(name + @"\Volatile", true).SetValue("ClientConnected", connected ? 1 : 0);
}
settings.Close();
connectors.Close();
