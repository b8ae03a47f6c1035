/*
 * Keeps a private copy of a string array and hands out fresh copies only when they differ from
 * what a caller last published, so no array is shared between the item and its callers. Update
 * swaps in a new copy and PublishRawValues compares and copies under the same lock object. The
 * caller keeps the array it was last given and passes it back on the next publish call.
 */
using System;

namespace ZalriRex.ApplicationServer
{
  /// <summary>
  /// Class to hold the TELBEVEX supervision item.
  /// </summary>
  public class IxlaVelItem
  {
    /// <summary>
    /// Holds the value of this item.
    /// </summary>
    string[] m_RawValues;

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="values">Value to be held in this item.</param>
    public IxlaVelItem(string[] values)
    {
      if (values != null)
      {
        // The array is copied rather than kept, so later changes to the caller's array do not
        // alter this item; a null argument leaves m_RawValues null, and such an item never
        // publishes anything.
        m_RawValues = new string[values.Length];
        Array.Copy(values, m_RawValues, values.Length);
      }
    }

    /// <summary>
    /// Update the item's value.
    /// </summary>
    /// <param name="values">New value to be hold in this item.</param>
    /// <returns></returns>
    public IxlaVelItem Update(string[] values)
    {
      lock (this.m_SyncObject)
      {
        // A null argument keeps the previous values, and the item is returned in either case.
        if (values != null)
        {
          m_RawValues = new string[values.Length];
          Array.Copy(values, m_RawValues, values.Length);
        }
        return this;
      }
    }

    /// <summary>
    /// Compare two values of type string[] for equality.
    /// </summary>
    /// <param name="lastPublishedValues">Item to be compared to this item.</param>
    /// <returns></returns>
    bool IsDirty(string[] lastPublishedValues)
    {
      if (this.m_RawValues == null)  // new value, but d'ont publish
        return false;
      if (lastPublishedValues == null) // new value
        return true;
      if (this.m_RawValues == lastPublishedValues) // same object
        return false;
      if (lastPublishedValues.Length != this.m_RawValues.Length) // length
        return true;
      // Elements are compared with the string equality operator, so equal text counts as
      // unchanged; for example, last ["a","b"] against current ["a","c"] has the same length but
      // differs at index 1, so the item is dirty.
      for (int index = 0; index < this.m_RawValues.Length; index++) // content
        if (lastPublishedValues[index] != this.m_RawValues[index])
          return true;

      return false;
    }

    // Thread syncronization
    /// <summary>
    /// Private variable holding the sync source.
    /// </summary>
    private object m_SyncObject = new object();

    /// <summary>
    /// Publish the item's values if it is different from null or different from the last published value.
    /// </summary>
    /// <param name="forcePublishAll">force publish</param>
    /// <param name="lastPublishedValues">last published value.</param>
    /// <returns></returns>
    public string[] PublishRawValues(bool forcePublishAll, string[] lastPublishedValues)
    {
      lock (this.m_SyncObject)
      {
        // A forced publish skips the comparison, but an item that has never held values still
        // returns null.
        if (m_RawValues != null && (forcePublishAll || IsDirty(lastPublishedValues)))
        {
          string[] values = new string[m_RawValues.Length];
          Array.Copy(this.m_RawValues, values, m_RawValues.Length);
          return values;
        }
      }

      return null;
    }
  }
}
