/*
 * Singleton that reads the unit generator XML config when it is created. The config provides a
 * country code-to-name map, a name file prefix, and male and female icon resource folders, and the
 * map and prefix are handed to NameGenerator. Names come from NameGenerator. Icons are loaded from
 * Unity Resources under the gender's folder plus "/" plus the country code, either at random or by
 * asset name. If the XML fails to load, the error is logged and the folders stay null, and
 * NameGenerator is not initialized.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GarroTix.AI;
using GarroTix.Core;
using UnityEngine;
namespace GarroTix.NetworkedCombatSystem
{
  public class UnitGenerator
  {    
    private static UnitGenerator instance;    
    private NameGenerator nameGenerator;
    private Dictionary<string, string> countries;
    private string maleIconFolder;
    private string femaleIconFolder;

	  public UnitGenerator()
	  {
      nameGenerator = new NameGenerator();
      countries = new Dictionary<string, string>();
      Initialize();
	  }

    /// <summary>
    /// Created on first access and kept for the process lifetime.
    /// </summary>
    public static UnitGenerator Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new UnitGenerator();
        }
        return instance;
      }
    }

    private void Initialize()
    {
      XmlDocument doc = Storage.LoadXmlResource(Configuration.RESOURCE_BASE_PATH + Configuration.UNITGENERATOR_CONFIG_FILE);
      if (doc == null)
      {
        Logging.Log(LogLevel.Error, "Unit Generator: Cannot load config data xml");
        return;
      }
        
      // The "//Country" XPath matches Country elements anywhere in the document, not just under
      // the root.
      XmlNodeList countryNodes = doc.DocumentElement.SelectNodes("//Country");
      Logging.Log(LogLevel.Info, "Unit Generator: Loading country count:" + countryNodes.Count);
      foreach (XmlNode countryNode in countryNodes)
      {
        string code = countryNode.Attributes["id"].InnerText;
        string name = countryNode.InnerText;

        Logging.Log(LogLevel.Info, "Unit Generator: found " + code + name);
        // Dictionary.Add throws on a repeated id attribute, so country codes must be unique in the
        // config.
        countries.Add(code, name);
      }

      // All three elements must be present, since their InnerText is read directly.
      string filePrefix = doc.DocumentElement.SelectSingleNode("//NameFilenamePrefix").InnerText;

      this.maleIconFolder = doc.DocumentElement.SelectSingleNode("//MaleCharacterIconFolder").InnerText;
      this.femaleIconFolder = doc.DocumentElement.SelectSingleNode("//FemaleCharacterIconFolder").InnerText;           

      // Runs last, after every country has been collected.
      this.nameGenerator.Initialize(filePrefix, this.countries);
    }

    /// <summary>
    /// Returns only a name, chosen by NameGenerator for the country and gender, with the list of
    /// names already used passed along.
    /// </summary>
    public string GenerateUnit(string countryCode, Gender gender, List<string> usedNames)
    {
      return this.nameGenerator.GetRandomNameByCountryCodeAndGender(countryCode, gender, usedNames);
    }

    public Texture2D GetRandomUnitIcon(String countryCode, Gender gender)
    {
      string folder = "";
      // Only Female picks the female folder; every other gender value uses the male folder.
      if (gender == Gender.Female)
        folder = this.femaleIconFolder + "/" + countryCode;
      else
        folder = this.maleIconFolder + "/" + countryCode;      

      // Every Texture2D in the folder is loaded on each call; nothing is cached here.
      UnityEngine.Object[] textures = UnityEngine.Resources.LoadAll(folder, typeof(Texture2D));
      if (textures == null || textures.Length == 0)
      {
        Logging.Log(LogLevel.Error, "UnitGenerator: Icon folder empty trying to load random icon: " + folder);
        return null;
      }
      else
      {
        // Unity's integer Random.Range excludes the upper bound, so the index runs from 0 to
        // Length-1.
        return (Texture2D) textures[UnityEngine.Random.Range(0, textures.Length)];
      }
    }

    public Texture2D GetUnitIcon(String countryCode, Gender gender, String iconName)
    {
      string folder = "";
      if (gender == Gender.Female)
        folder = this.femaleIconFolder + "/" + countryCode;
      else
        folder = this.maleIconFolder + "/" + countryCode;

      UnityEngine.Object[] textures = UnityEngine.Resources.LoadAll(folder, typeof(Texture2D));
      if (textures == null || textures.Length == 0)
      {
        Logging.Log(LogLevel.Error, "UnitGenerator: Icon folder empty trying to load icon: " + folder);
        return null;
      }      

      foreach (UnityEngine.Object t in textures)
      {
        // The asset name must match exactly, including case; if nothing matches, the result is
        // null.
        if (t.name.Equals(iconName))
          return (Texture2D) t;        
      }

      return null;
    }
  }
}
