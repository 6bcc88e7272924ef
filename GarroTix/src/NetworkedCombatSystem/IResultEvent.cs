using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// What an action reports; every event is serialized with the model it stays in.
    /// </summary>
    public interface IResultEvent : ISerializable
    {
    }
}
