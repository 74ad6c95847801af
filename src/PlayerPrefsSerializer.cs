/*
 * Turns serializable objects into Base64 text with one shared BinaryFormatter and back again,
 * stored under a PlayerPrefs key (Save, Load) or handled as a plain string (Encode, Decode). The
 * binder limits which types a stream may name when read back.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;
using System.Runtime.Serialization;

public class PlayerPrefsSerializer {

    public static BinaryFormatter bf = new BinaryFormatter { Binder = new GameTypesBinder() };

    /// <summary>
    /// Save data holds only the game's own types, so any other type in a stream is refused.
    /// </summary>
    class GameTypesBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // assemblyName is ignored; typeName is looked up only in SaveData's assembly, and a
            // name not found there throws, ending the whole read.
            Type type = typeof(SaveData).Assembly.GetType(typeName);
            if (type == null)
            {
                throw new SerializationException("Type not allowed in save data: " + typeName);
            }
            return type;
        }
    }

    public static void Save(string prefKey, object serializableObject)
    {
        MemoryStream memoryStream = new MemoryStream();
        bf.Serialize(memoryStream, serializableObject);
        string dataString = Convert.ToBase64String(memoryStream.ToArray());
        PlayerPrefs.SetString(prefKey, dataString);
    }

    public static T Load<T>(string prefKey)
    {
        // A missing key gives default(T); text that is not valid Base64 or not a valid stream
        // throws to the caller.
        if (PlayerPrefs.HasKey(prefKey))
        {
            string dataString   = PlayerPrefs.GetString(prefKey);
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dataString));
            return (T)bf.Deserialize(memoryStream);
        }
        else
        {
            return default(T);
        }
    }

    public static string Encode(object serializableObject)
    {
        MemoryStream memoryStream = new MemoryStream();
        bf.Serialize(memoryStream, serializableObject);
        return Convert.ToBase64String(memoryStream.ToArray());
    }

    public static T Decode<T>(string serialized)
    {
        // Unlike Load, any failure here, including a refused type or a wrong cast, is logged and
        // becomes default(T).
        try
        {
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(serialized));
            return (T)bf.Deserialize(memoryStream);
        }
        catch (Exception ex)
        {
            Debug.Log("WIN: Invalid string for encoded save data! (Exception: " + ex.Message + ")");
            return default(T);
        }
    }
}
