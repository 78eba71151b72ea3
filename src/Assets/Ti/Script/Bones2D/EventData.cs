/*
 * Serializable event record: name, string, int and float parameters, and sound.
 */
using UnityEngine;

namespace Bones2D
{
  [System.Serializable]
  public class EventData
  {
    public string eventName;
    public string stringParam;
    public int intParam;
    public float floatParam;
    public string sound;
  }
}
