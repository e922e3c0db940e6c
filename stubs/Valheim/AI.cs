// Stand-in for Valheim's BaseAI (game): each frame a creature takes the nearest enemy in view as its target.
// Enemies by faction, plainly: players and everyone else are enemies; creatures of all factions are one side.
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    public float m_viewRange = 30f;

    private Character m_targetCreature;

    private void Update()
    {
        Character self = GetComponent<Character>();
        m_targetCreature = self != null && !self.IsDead() ? FindEnemy() : null;
    }

    public Character GetTargetCreature() => m_targetCreature;

    public Character FindEnemy()
    {
        Character self = GetComponent<Character>();
        Character nearest = null;
        float nearestDistance = m_viewRange;
        foreach (Character other in Character.GetAllCharacters())
        {
            if (other == null || other.IsDead() || !IsEnemy(self, other)) continue;
            float distance = Vector3.Distance(self.transform.position, other.transform.position);
            if (distance <= nearestDistance)
            {
                nearest = other;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    public static bool IsEnemy(Character a, Character b) =>
        a != null && b != null && a != b && (a.m_faction == Character.Faction.Players) != (b.m_faction == Character.Faction.Players);
}
