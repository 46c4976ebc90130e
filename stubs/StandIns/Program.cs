// Starts the stand-ins: the web stand-ins on http://127.0.0.1:5100 and the DTC server on 127.0.0.1:11099.
// Each line typed on standard input is sent to the connected SierraStep as a DTC JSON message.
using Microsoft.Extensions.Hosting;
using SierraStep.StandIns;
using System;

var host = new StandInHost("http://127.0.0.1:5100");
await host.App.StartAsync();
using var sierra = new SierraDtcServer();
sierra.Start();
Console.WriteLine("Stand-ins ready: web on http://127.0.0.1:5100, DTC on 127.0.0.1:11099. Type DTC JSON lines to send.");

string line;
while ((line = Console.ReadLine()) != null)
{
    await sierra.Send(line);
}
await host.App.WaitForShutdownAsync();
