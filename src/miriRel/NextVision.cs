using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using NLog;
namespace miriRel;
/// <summary>
/// Manages Message relay between NextVision Gimbal and the GCS
/// </summary>

class NextVision
{
    /// Listener for collecting UDP packets received from NextVision
    UDPListener nextVisionUDPListner;
    /// Sender for commands to NextVision
    UDP_Connection nextVisionUDPSender;
    /// Logging
    private NLog.Logger log = LogManager.GetCurrentClassLogger();
    public NextVision()
    {
        log.Info("Starting NextVision Controller...");
        InitNextVision();
    }
    private void InitNextVision()
    {
        taldalixConfig cfg = taldalixConfig.GetInstance();

        // Any UDP port, 0 to 65535, fits.
        int GimbalDataPort = Convert.ToUInt16(cfg.appConfig["GIMBAL_DATA_PORT"]);
        string GimbalServerIP = cfg.appConfig["GIMBAL_IP"];
        log.Info($"Opening port for NextVision data at {GimbalDataPort}");
        //Create a listner for the Gimbal info port
        nextVisionUDPListner = new UDPListener(GimbalDataPort);
        nextVisionUDPListner.PacketReceived += onReceivedNextVisionUdp;


        //Parse NextVision Connection info
        string[] nvConfig = cfg.appConfig["GIMBAL_CONN"].Split(',');
        // GIMBAL_CONN is "interface,endpoint"; an empty interface field means no specific
        // interface is bound. A missing comma throws IndexOutOfRangeException here.
        IPEndPoint nvConnection = IPEndPoint.Parse(nvConfig[1]);
        // Determine optional network interface.
        NetworkInterface networkIF = null;
        if (nvConfig[0].Length > 0)
        {
            try
            {
                // First throws InvalidOperationException when no interface name matches exactly,
                // which the catch below reports.
                networkIF = NetworkInterface.GetAllNetworkInterfaces().First(x => x.Name.Equals(nvConfig[0]));
                if (networkIF.OperationalStatus is not OperationalStatus.Up)
                {
                    log.Error($"NextVision Specified Network Interface not operational: {nvConfig[0]}");
                    // Returning early leaves nextVisionUDPSender null, so a later sendUDP call
                    // throws NullReferenceException.
                    return;
                }
            }
            catch (InvalidOperationException)
            {
                log.Error($"Exiting miriRel, Invalid Interface name for NextVision: {nvConfig[0]}");
                return;
            }
        }
        //Create a UDP Sender for NextVision
        nextVisionUDPSender = new UDP_Connection(nvConnection.Address, nvConnection.Port, networkIF?.Name);
        return;
    }
    /// <summary>
    /// Event Handler for when a UDP packet is received.
    /// NextVision Status packets arrive with a type of 255.  Relay to GCS
    /// </summary>
    /// <param name="packet">Data Packet from NextVision</param>
    private void onReceivedNextVisionUdp(IPEndPoint sender, byte[] packet)
    {
        // Index 5 holds the packet type, so anything six bytes or shorter is dropped.
        if (packet is null || packet.Length <= 5)
            return;
        // Only status packets are relayed; every other type is silently ignored.
        if (packet[5] is 255)
            Program.sendUDPtoGCS(packet);
    }
    /// <summary>
    /// Sends Message to gimbal
    /// </summary>
    /// <param name="bytes">Message to send to Next Vision</param>
    public void sendUDP(byte[] bytes)
    {
        this.nextVisionUDPSender.Send(bytes);
    }


}
