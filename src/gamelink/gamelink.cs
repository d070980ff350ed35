/*
 * Holds server-side state for lobbies and their connected clients. Each Lobby keeps a list of
 * Client objects. Each Client points back to its Lobby and carries its TcpClient, a pending
 * outgoing text string and a close flag.
 */
using System.Net.Sockets;
using System.Collections.Generic;

namespace gamelink
{
    class Lobby
    {
        public List<Client> clientlist = new List<Client>();
        public int pid;
        public int lobbyid;

        public Lobby(int id)
        {
            lobbyid = id;
        }
    }
    class Client
    {
        public TcpClient tcp;
        public string tosend;
        public Lobby lobby;
        public string username;
        public int lid;
        public int pid;
        public bool closenow = false;
        public float lastmsg;

        public Client(TcpClient t, Lobby lobby)
        {
            tcp = t;
            tosend = "";
            this.lobby = lobby;
        }
    
    }
}
