/*
 * Serializable layout data that gives, for each upgrade type, a group of sockets. Each socket has
 * a sub-part type and a required level. Both arrays start out empty.
 */
using System;
using Extensions.Printables;
using UnityEngine;

[Serializable]
public class SubPartTemplate
{
    public SocketGroup[] socketGroups = new SocketGroup[0];

    [Serializable]
    public class SocketGroup
    {
        public UpgradeType upgradeType;
        public Socket[] sockets = new Socket[0];
    }

    [Serializable]
    public class Socket
    {
        public SubPartType type;
        public int requiredLevel;
    }
}
