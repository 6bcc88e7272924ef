/*
 * Holds the full opening angle of a weapon's damage cone and exposes it as a symmetric pair of
 * half-angles around the aim direction. It can be built from a number, from an XML element's angle
 * attribute, or through SerializationHelper.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace GarroTix.NetworkedCombatSystem
{

    [Serializable]
    public class WeaponSector : ISerializable
    {
        #region attributes

        /// <summary>
        /// Full width of the cone; MinAngle and MaxAngle each take half of it.
        /// </summary>
        private double angle = 0;

        #endregion
        #region constructor

        protected WeaponSector(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }

        public WeaponSector(int angle)
        {
            this.angle = angle;
        }

        /// <summary>
        /// A null node gives a zero-width sector, which Weapon treats as no sector damage.
        /// </summary>
        public WeaponSector(XmlNode node)
        {
            if (node != null)
                angle = Convert.ToDouble(node.Attributes["angle"].Value);
            else
                angle = 0;
        }

        #endregion
        #region methods

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        #endregion
        #region properties

        /// <summary>
        /// An angle of 90 gives bounds -45 and 45 around the aim direction.
        /// </summary>
        public double MaxAngle { get { return angle / 2; } }

        public double MinAngle { get { return -1 * angle / 2; } }

        public override string ToString()
        {
            return "WeaponSector: " + angle.ToString();
        }

        #endregion
    }
}
