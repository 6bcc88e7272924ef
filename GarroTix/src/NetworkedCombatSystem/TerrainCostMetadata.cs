/*
 * Tile metadata that adds an extra AP cost to a tile. The cost can be edited in an immediate-mode
 * GUI field and is saved as an AP attribute in XML. The ExtraAP setter keeps the apValue text in
 * step with the number that the inspector field edits.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    [Serializable]
    public class TerrainCostMetadata : BaseTileMetadata, ISerializable
    {
        private int extraAP;
		private string apValue;
		
		protected TerrainCostMetadata(SerializationInfo info, StreamingContext context): base(info, context)
		{
		}
		
		public TerrainCostMetadata()
		{
			// The default cost is 1, so a new instance's Code is "Ter_1".
			this.ExtraAP = 1;
		}

		public int ExtraAP 
		{
			get
			{
				return extraAP;
			}
			
			set
			{
				extraAP = value;
				apValue = value.ToString();
			}
		}
		
        public override string Code { get { return "Ter_" + ExtraAP.ToString(); } }
        public override string HumanName { get { return "Terrain cost"; } }
        public override string Group { get { return "Map"; } }

        public override bool InspectorGUI()
        {
            int oldValue = extraAP;
            GUILayout.BeginHorizontal();

            GUILayout.Label("Extra AP: ");
            apValue = GUILayout.TextField(apValue);
            // Text that is not a whole number parses to 0 through SafeInt. The result is true only
            // when the parsed number differs from the value before the edit.
            extraAP = SafeInt(apValue);
            GUILayout.EndHorizontal();
            return oldValue != extraAP;
        }
        
        #region Xml

        public override void FromXml(System.Xml.XmlNode node)
        {
            base.FromXml(node);

            ExtraAP = XmlHelper.GetAttribute<int>(node, "AP");
        }

        public override XmlNode ToXml(XmlDocument doc)
        {
            XmlNode node = base.ToXml(doc);
            XmlHelper.SetAttribute(node, "AP", ExtraAP);
            return node;
        }

        #endregion
	}
}
