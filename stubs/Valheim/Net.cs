// Stand-in for Valheim's network objects (game): ZNetView, ZDO (an in-memory key-value store) and ZNet's clock.
using System.Collections.Generic;
using UnityEngine;

// Each view gets its own owned ZDO; ReplicateFrom turns it into another client's copy of an existing one.
public partial class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake() { m_zdo = new ZDO(); }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    // Stand-in only: this view reads owner's ZDO data without owning it (a remote client's copy).
    public void ReplicateFrom(ZNetView owner) { m_zdo = owner.GetZDO().Replica(); }
}

public partial class ZDO
{
    // Shared between a ZDO and its replicas: a write by the owner is seen by every copy at once.
    private readonly Dictionary<int, int> m_ints;
    private readonly Dictionary<int, long> m_longs;
    private readonly bool m_owner;

    public ZDO() : this(new Dictionary<int, int>(), new Dictionary<int, long>(), true) { }
    private ZDO(Dictionary<int, int> ints, Dictionary<int, long> longs, bool owner) { m_ints = ints; m_longs = longs; m_owner = owner; }

    public bool IsOwner() => m_owner;
    public ZDO Replica() => new ZDO(m_ints, m_longs, false);

    public void Set(int hash, int value) { m_ints[hash] = value; }
    public void Set(int hash, long value) { m_longs[hash] = value; }
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int value) ? value : defaultValue;
    public long GetLong(int hash, long defaultValue = 0) => m_longs.TryGetValue(hash, out long value) ? value : defaultValue;
}

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public double GetTimeSeconds() => Time.time;
}
