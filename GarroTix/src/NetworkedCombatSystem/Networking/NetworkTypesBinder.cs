using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem.Networking
{
    /// <summary>
    /// Lets the binary formatter build, from the bytes another node sends, only the types that a
    /// model and an action are made of: the game's own, and the collections and values that hold
    /// them. Any other type stops the read with a SerializationException.
    /// </summary>
    public class NetworkTypesBinder : SerializationBinder
    {
        private static readonly Type[] Collections =
        {
            typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>),
            EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Not a type of a model or an action: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsPrimitive || type == typeof(string) || type == typeof(ArrayList) || type.Assembly == typeof(NetworkTypesBinder).Assembly)
                return true;
            return type.IsGenericType && Array.IndexOf(Collections, type.GetGenericTypeDefinition()) >= 0
                && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
        }
    }
}
