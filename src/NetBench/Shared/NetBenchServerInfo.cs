/*
 * Serializable address, port, session name and passwords for a server.
 */
using System;

[Serializable]
public class NetBenchServerInfo
{
    public string ip;
    public int port;
    public string sessionName;
    public string password;
    public string adminPassword;
}
