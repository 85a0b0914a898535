// Stand-in for the game's ZDO (a networked object's data: id, owner, prefab, position and
// named values keyed by stable string hashes) and ZDOID (its id).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long m_userID;
    public uint m_id;

    public ZDOID(long userID, uint id) { m_userID = userID; m_id = id; }
    public long UserID => m_userID;
    public uint ID => m_id;
    public bool IsNone() => m_userID == 0 && m_id == 0;

    public bool Equals(ZDOID other) => m_userID == other.m_userID && m_id == other.m_id;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => m_userID.GetHashCode() ^ m_id.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => m_userID + ":" + m_id;
}

public partial class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
    public int m_prefab;
    public bool m_persistent;
    public bool m_valid = true;
    public bool Created;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    // Every named value, keyed by the name's stable hash.
    public Dictionary<int, object> m_data = new Dictionary<int, object>();

    public bool IsValid() => m_valid;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 position) => m_position = position;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rotation) => m_rotation = rotation;

    public long GetOwner() => m_owner;
    public bool HasOwner() => m_owner != 0L;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public void SetOwner(long owner) => m_owner = owner;

    /// <summary>
    /// okForNotOwner is ignored here, and each Set only stores the value in m_data; the game's ZDO
    /// also raises its data revision so that the change is sent to other peers, which this stub
    /// never does.
    /// </summary>
    public void Set(int hash, int value, bool okForNotOwner = false) => m_data[hash] = value;
    public void Set(int hash, float value) => m_data[hash] = value;
    public void Set(int hash, long value) => m_data[hash] = value;
    public void Set(int hash, bool value) => m_data[hash] = value ? 1 : 0;
    public void Set(int hash, string value) => m_data[hash] = value;
    public void Set(int hash, byte[] value) => m_data[hash] = value;
    public void Set(int hash, Vector3 value) => m_data[hash] = value;
    public void Set(int hash, Quaternion value) => m_data[hash] = value;
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, byte[] value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, Vector3 value) => Set(name.GetStableHashCode(), value);

    bool TryGet<T>(int hash, out T value)
    {
        if (m_data.TryGetValue(hash, out object stored) && stored is T typed) { value = typed; return true; }
        value = default;
        return false;
    }

    public int GetInt(int hash, int defaultValue = 0) => TryGet(hash, out int v) ? v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => TryGet(hash, out float v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => TryGet(hash, out long v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => TryGet(hash, out int v) ? v != 0 : defaultValue;
    public string GetString(int hash, string defaultValue = "") => TryGet(hash, out string v) ? v : defaultValue;
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) => TryGet(hash, out byte[] v) ? v : defaultValue;
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => TryGet(hash, out Vector3 v) ? v : defaultValue;
    public Quaternion GetQuaternion(int hash, Quaternion defaultValue) => TryGet(hash, out Quaternion v) ? v : defaultValue;

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public byte[] GetByteArray(string name, byte[] defaultValue = null) => GetByteArray(name.GetStableHashCode(), defaultValue);

    public bool GetInt(string name, out int value) => TryGet(name.GetStableHashCode(), out value);
    public bool GetFloat(string name, out float value) => TryGet(name.GetStableHashCode(), out value);
    public bool GetString(string name, out string value) => TryGet(name.GetStableHashCode(), out value);

    public override string ToString() => "ZDO " + m_uid + " prefab " + m_prefab;
}
