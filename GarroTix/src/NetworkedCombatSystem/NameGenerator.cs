/*
 * Builds random full names from per-country name lists. Initialize reads surnames and male and
 * female given names from XML resources into two dictionaries keyed by country.
 * GetRandomNameByCountryCodeAndGender then joins a random given name and surname drawn with
 * Combat.Random. Initialize must run before any name is drawn, and calling it again with an
 * already loaded country throws on Add.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    public class NameGenerator
    {
        /// <summary>
        /// Keyed by country, then by gender. Only Male and Female lists are created, so any other
        /// gender value throws on lookup when a name is drawn.
        /// </summary>
        Dictionary<string, Dictionary<Gender, List<string>>> givenNames = new Dictionary<string, Dictionary<Gender, List<string>>>();
        Dictionary<string, List<string>> surNames = new Dictionary<string, List<string>>();
		public NameGenerator () {
			
		}
		
		/// <summary>
		/// Loads one XML file per country key; the dictionary values are not used. Stops at the
		/// first file that fails, so later countries stay unloaded. A country key that appears
		/// twice throws on Add.
		/// </summary>
		public void Initialize (string fileprefix, Dictionary<string, string> countries) {
            foreach (string c in countries.Keys)
            {
                XmlDocument doc = Storage.LoadXmlResource(Configuration.RESOURCE_BASE_PATH + fileprefix + c);
                if (doc == null)
                {
                    Logging.Log(LogLevel.ERROR, "NameGenerator: Cannot load name data xml");
                    return;
                }
                // The '//' prefix searches the whole document, so N elements under any SurNames
                // element are collected, not only direct children of the root.
                XmlNodeList lastNames = doc.DocumentElement.SelectNodes("//SurNames/N");
                Logging.Log(LogLevel.DEBUG, "NameGenerator: Found surnames for " + c +" count:" + lastNames.Count);

                List<string> surNameList = new List<string>();
                foreach (XmlNode n in lastNames)
                {
                    string name = n.InnerText;
                    surNameList.Add(name);
                }
                surNames.Add(c, surNameList);

                List<string> maleFirstNames = new List<string>();
                List<string> femaleFirstNames = new List<string>();
                Dictionary<Gender, List<string>> fNames = new Dictionary<Gender, List<string>>();
                fNames.Add(Gender.Male, maleFirstNames);
                fNames.Add(Gender.Female, femaleFirstNames);
                // The lists are registered before they are filled, so the loops below fill the
                // stored lists directly.
                givenNames.Add(c, fNames);
                XmlNodeList maleFirstNameList = doc.DocumentElement.SelectNodes("//Male/N");
                Logging.Log(LogLevel.DEBUG, "NameGenerator: Found male given name for " + c + " count:" + maleFirstNameList.Count);
                foreach (XmlNode n in maleFirstNameList)
                {
                    string name = n.InnerText;
                    maleFirstNames.Add(name);
                }
                XmlNodeList femaleFirstNameList = doc.DocumentElement.SelectNodes("//Female/N");
                Logging.Log(LogLevel.DEBUG, "NameGenerator: Found female given name for " + c + " count:" + femaleFirstNameList.Count);
                foreach (XmlNode n in femaleFirstNameList)
                {
                    string name = n.InnerText;
                    femaleFirstNames.Add(name);
                }
            }
		}
		
		public string GetRandomNameByCountryCodeAndGender (string countryCode, Gender gender, List<string> usedNames) {
            
            string name = "";
            bool validName = false;
            // Keeps drawing until it gets a name not in usedNames, and never ends if every
            // combination is already used. An unknown country or an empty list throws when a name
            // is drawn.
            while (!validName)
            {
                // Names take the form "Given Surname" with one space, and usedNames is compared
                // against this full string.
                name = GetRandomFirstName(countryCode, gender) + " " + GetRandomSurName(countryCode);
                if (!usedNames.Contains(name))
                {
                    validName = true;
                }
            }
			return name;
		}
		
		private string GetRandomFirstName (string countryCode, Gender gender) {
            // The draw uses Combat.Random rather than a local generator, so each name takes values
            // from that shared source.
            int rndIndex = Combat.Random.Next(givenNames[countryCode][gender].Count);
            return givenNames[countryCode][gender][rndIndex];
		}

        private string GetRandomSurName(string countryCode)
        {
            int rndIndex = Combat.Random.Next(surNames[countryCode].Count);
            return surNames[countryCode][rndIndex];
        }
		

	}
}
