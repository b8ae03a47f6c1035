using ZalriRex.Tools.Threading;
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace ZalriRex.Tools.Communications {
    /// <summary>
    /// Shares one polling thread among up to 64 sockets. Each group's thread starts when its first
    /// client is added and is stopped once its last client is removed.
    /// </summary>
    internal class SocketClientGroup {
        private static ArrayList m_Groups = new ArrayList();

        public static void AddClient(SocketClient client) {
            int groupIndex = -1;

            // This value represents the maximum number
            // of clients within a single group. 64 is 
            // the maximum number the select() syscall does
            // support. As relieving the select() syscall 
            // if there is no data currently available
            // does improve performance, it is an interesting
            // observation to see what happens if we
            // choose other values.
            int minCount = 64;
            SocketClientGroup current;
            int thisCount;

            lock (m_Groups) {
                // Picks the group with the fewest clients, and only a group below 64 qualifies.
                // With group counts 64, 10 and 3, index 2 is chosen. When every group is full, a
                // new group is appended.
                for (int i = 0; i < m_Groups.Count; i++) {
                    thisCount = ((SocketClientGroup)m_Groups[i]).Count;
                    if (thisCount < minCount) {
                        minCount = thisCount;
                        groupIndex = i;
                    }
                }
                if (groupIndex < 0) {
                    current = new SocketClientGroup();
                    groupIndex = m_Groups.Add(current);
                }
                else {
                    current = m_Groups[groupIndex] as SocketClientGroup;
                }
            }

            // Runs outside the m_Groups lock, so another caller may add to the same group
            // concurrently. The count can then briefly pass 64.
            current.InternalAddClient(client);
        }

        public static void RemoveClient(SocketClient client) {
            // m_SocketGroupRef is null when the client was never added or was already removed, and
            // in that case the call does nothing.
            SocketClientGroup group = client.m_SocketGroupRef as SocketClientGroup;
            if (group != null) {
                group.InternalRemoveClient(client);
            }
        }

        private ControlledThread m_Thread;
        private SortedList m_Clients = new SortedList();

        protected SocketClientGroup() {
        }


        protected int Count {
            get {
                lock (this) {
                    return m_Clients.Count;
                }
            }
        }

        protected void InternalAddClient(SocketClient client) {
            lock (this) {
                client.m_SocketGroupRef = this;
                // The socket's hash code is the key. The polling thread finds clients again
                // through socket.GetHashCode(), so two sockets with the same hash would make
                // SortedList.Add throw.
                client.m_SocketGroupKey = client.Socket.GetHashCode();
                m_Clients.Add(client.m_SocketGroupKey, client);
                // The first client starts the thread. A later re-add after emptying keeps the
                // running thread if the queued check has not yet run.
                if (m_Thread == null) {
                    m_Thread = new ControlledThread(SocketClientGroupThread, "Socket Client Group").Start();
                }
            }
        }

        protected void InternalRemoveClient(SocketClient client) {
            lock (this) {
                m_Clients.Remove(client.m_SocketGroupKey);
                client.m_SocketGroupRef = null;
                client.m_SocketGroupKey = null;
                if (m_Clients.Count == 0) {
                    // We must not wait for the thread while being 
                    // inside the _same_ thread, so defer.
                    ThreadPool.QueueUserWorkItem(InternalCheckThread);
                }
            }
        }

        /// <summary>
        /// The count is checked again under the lock, because clients may have been added after the
        /// removal queued this check.
        /// </summary>
        protected void InternalCheckThread(Object state) {
            lock (this) {
                if (m_Clients.Count == 0 && m_Thread != null) {
                    m_Thread.Stop(3000);
                    m_Thread = null;
                }
            }
        }

        private void SocketClientGroupThread(ControlledThread thread) {
            ArrayList activeConnections = new ArrayList();
            int index;
            SocketClient client;

            // Wait(0) returns at once and stays true until the thread is told to stop.
            while (thread.Wait(0)) {
                activeConnections.Clear();
                lock (this) {
                    for (index = 0; index < m_Clients.Count; index++) {
                        // The socket list is copied under the lock so that Select runs without
                        // holding it, and adds and removes are not blocked for the 100 ms it can
                        // wait.
                        client = m_Clients.GetByIndex(index) as SocketClient;
                        if (client.Socket != null)
                            activeConnections.Add(client.Socket);
                    }
                }
                if (activeConnections.Count > 0) {
                    try {
                        // Select removes the sockets that are not readable from the list in place.
                        // After a timeout, the list holds only the sockets that are ready.
                        Socket.Select(activeConnections, null, null, 100000); // 1/10 sec.
                    }
                    catch (Exception e) {
                        Trace.WriteLine(e.ToString());
                    }
                    foreach (Socket socket in activeConnections) {
                        try {
                            // A client removed since the list was copied gives null here. The
                            // resulting exception is caught and traced below.
                            client = m_Clients[socket.GetHashCode()] as SocketClient;
                            if (socket.Available <= 0) {
                                // It is very unlikely that select() reports a readable
                                // socket if data is in fact *not* available.
                                client.ForceDisconnect();
                            }
                            else {
                                client.DataAvailable();
                            }
                        }
                        catch (Exception e) {
                            Trace.WriteLine(e.ToString());
                        }
                    }
                }
                else {
                    // With no sockets to watch, this short wait keeps the loop from spinning at
                    // full CPU.
                    thread.Wait(10);
                }
            }
        }
    }
}
