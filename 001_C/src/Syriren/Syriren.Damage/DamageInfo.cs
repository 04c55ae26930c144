/*
 * Records one damage event: the amount, the kind of damage, and a sequence number taken from a
 * counter shared by the whole class when the object is built.
 */
namespace Syriren.Damage
{
    public class DamageInfo
    {
        public enum DamageType
        {
            DamageType_Push,    // Pushed by another entity
            DamageType_Kick     // Kicked by an entity
        }

        DamageType m_damageType;
        int m_damageId;
        int m_damage;
        static int m_nextDamageId;
        public DamageInfo(int i_dmg,DamageType i_damageType)
        {
            m_damage = i_dmg;
            m_damageType = i_damageType;
            // Each instance takes the current counter value and then advances it, so IDs run 0, 1,
            // 2 in creation order across all instances.
            m_damageId = m_nextDamageId;
            ++m_nextDamageId;
        }

        public int Damage { get { return (m_damage); } }
        public int DamageID { get { return (m_damageId); } }
        public DamageType TypeOfDamage { get { return (m_damageType); } }
    }
}
