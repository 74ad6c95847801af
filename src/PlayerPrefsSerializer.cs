using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;

public class PlayerPrefsSerializer {

    public static BinaryFormatter bf = new BinaryFormatter();

    public static void Save(string prefKey, object serializableObject)
    {
        MemoryStream memoryStream = new MemoryStream();
        bf.Serialize(memoryStream, serializableObject);
        string dataString = Convert.ToBase64String(memoryStream.ToArray());
        PlayerPrefs.SetString(prefKey, dataString);
    }

    public static T Load<T>(string prefKey)
    {
        if (PlayerPrefs.HasKey(prefKey))
        {
            string dataString   = PlayerPrefs.GetString(prefKey);
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dataString));
            T result = (T)bf.Deserialize(memoryStream);
            return result;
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
        string dataString = Convert.ToBase64String(memoryStream.ToArray());
        return dataString;
    }

    public static T Decode<T>(string serialized)
    {
        MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(serialized));
        try
        {
            T result = (T)bf.Deserialize(memoryStream);
            return result;    
        }
        catch (Exception ex)
        {
            Debug.Log("WIN: Invalid string for encoded save data! (Exception: " + ex.Message + ")");
            return default(T);
        }
    }
}
