/*
 * Keeps UnitItem objects twice: in a flat list that rejects an item already present, and in an
 * index from each item's Id to every item that has that Id. Add, Remove, MoveTo, Clone and the
 * subtraction operator keep the two in step, while Add and Remove(string) also update the item's
 * own container link. Once a holder is assigned, the holder's Name replaces the container's own
 * name.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GarroTix.NetworkedCombatSystem {
  //ObjectContainer: contains UnitItems (collection of them)

  [Serializable]
  public class ObjectContainer : ISerializable {

    /// <summary>
    /// Set by Assign and cleared by Unassign; while set, Name returns the holder's name.
    /// </summary>
    private IContainerHolder holder;
    [CustomSerialized]
    private List<UnitItem> objects = new List<UnitItem>();
    [CustomSerialized]
    private Dictionary<string, List<UnitItem>> groupedObjects = new Dictionary<string, List<UnitItem>>();

    private string name = "";
    private bool allowGlobal = false;

    protected ObjectContainer(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Deserialize(this, info, context);
      objects = SerializationHelper.DeserializeList<UnitItem>(info, "objects");
      groupedObjects = SerializationHelper.DeserializeDictionaryList<string, UnitItem>(info, "groupedObjects");
    }

    public ObjectContainer() { }

    public ObjectContainer(string name) {
      SetName(name);
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Serialize(this, info, context);
      SerializationHelper.SerializeList<UnitItem>(info, "objects", objects);
      SerializationHelper.SerializeDictionaryList<string, UnitItem>(info, "groupedObjects", groupedObjects);
    }

    public void SetName(string name) {
      this.name = name;
    }

    public bool AllowGlobal {
      get { return allowGlobal; }
      set { allowGlobal = value; }
    }

    public List<UnitItem> Objects {
      get { return objects; }
    }

    public Dictionary<string, List<UnitItem>> GroupedObjects {
      get { return groupedObjects; }
    }

    public IContainerHolder Holder {
      get { return holder; }
    }

    public string Name {
      get {
        if(Holder == null) {
          return name;
        }
        else {
          return Holder.Name;
        }
      }
    }

    public string OwnName {
      get { return name; }
    }

    /// <summary>
    /// Contains stops a second add of an item already present; only a new item is indexed and given
    /// this container through AssignContainer.
    /// </summary>
    public void Add(UnitItem obj) {
      if(!objects.Contains(obj)) {
        objects.Add(obj);
        AddGroupedLink(obj);
        obj.AssignContainer(this);
      }
    }

    /// <summary>
    /// Unlike Remove(string), this does not call RemoveContainer, so MoveTo can pass the item
    /// straight to a container whose Add assigns it again.
    /// </summary>
    public void Remove(UnitItem obj) {
      objects.Remove(obj);
      RemoveGroupedLink(obj);
    }

    public void Remove(string id) {
      UnitItem obj = GetObject(id);
      if(obj != null) {
        Remove(obj);
        obj.RemoveContainer();
      }
    }

    public void Assign(IContainerHolder holder) {
      this.holder = holder;
    }

    public void Unassign() {
      this.holder = null;
    }

    private void RecreateGroupedObjects() {
      groupedObjects.Clear();
      foreach(UnitItem obj in objects) {
        AddGroupedLink(obj);
      }
    }

    private void AddGroupedLink(UnitItem obj) {
      List<UnitItem> col = null;
      if(!groupedObjects.ContainsKey(obj.Id)) {
        col = new List<UnitItem>();
        groupedObjects[obj.Id] = col;
      }
      else {
        col = groupedObjects[obj.Id];
      }
      col.Add(obj);
    }

    private void RemoveGroupedLink(UnitItem obj) {
      if(groupedObjects.ContainsKey(obj.Id) ) {
        List<UnitItem> col = groupedObjects[obj.Id];
        col.Remove(obj);
      }
    }

    /// <summary>
    /// Add already indexes each clone, and RecreateGroupedObjects then clears and rebuilds the
    /// index from the list, so each clone appears once. The copy shares the holder but has an empty
    /// own name.
    /// </summary>
    public ObjectContainer Clone() {
      ObjectContainer res = new ObjectContainer();
      foreach(UnitItem obj in objects) {
        res.Add(obj.Clone());
      }
      res.RecreateGroupedObjects();
      res.Assign(Holder);
      return res;
    }

    /// <summary>
    /// Returns the first item filed under id, or null when the key is missing or its list was
    /// emptied by removals.
    /// </summary>
    public UnitItem GetObject(string id) {
      if(!groupedObjects.ContainsKey(id)) {
        return null;
      }
      if(groupedObjects[id].Count == 0) {
        return null;
      }
      return groupedObjects[id][0];
    }

    public GameUnit GetUnit() {
      return Holder as GameUnit;
    }

    public bool IsEmpty() {
      return objects.Count == 0;
    }

    /// <summary>
    /// Counts Ids that still have items and skips emptied keys: Ids a, a, b with b removed give 1.
    /// </summary>
    public int GetGroupedObjectsCount() {
      int n = 0;
      foreach(string key in groupedObjects.Keys) {
        if(groupedObjects[key].Count == 0) {
        }
        else n++;
      }
      return n;
    }

    /// <summary>
    /// Moves only the first item with this id and does nothing if there is none.
    /// </summary>
    public void MoveTo(ObjectContainer anotherContainer, string id) {
      UnitItem obj = GetObject(id);
      if(obj == null) {
        return;
      }
      MoveTo(anotherContainer, obj);
    }

    public void MoveTo(ObjectContainer anotherContainer, UnitItem obj) {
      Remove(obj);
      anotherContainer.Add(obj);
    }

    /// <summary>
    /// Items are not removed from anotherContainer, so both lists hold them afterwards; Add points
    /// each item's container at this one.
    /// </summary>
    public void JoinFrom(ObjectContainer anotherContainer) {
      foreach(UnitItem obj in anotherContainer.objects) {
        Add(obj);
      }
    }

    /// <summary>
    /// Clones cont1 and then removes, for each item in cont2, the first clone with the same Id,
    /// leaving both operands unchanged: Ids a, a, b minus one a leaves a, b.
    /// </summary>
    public static ObjectContainer operator -(ObjectContainer cont1, ObjectContainer cont2) {
      ObjectContainer res = cont1.Clone();
      foreach(UnitItem obj in cont2.objects) {
        res.Remove(obj.Id);
      }
      return res;
    }
  }
}
