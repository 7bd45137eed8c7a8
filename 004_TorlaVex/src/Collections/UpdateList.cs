using System.Collections;
using System.Collections.Generic;

namespace TorlaVex.Collections
{
    /// <summary>
    /// UpdateList is a list class that allows you to 
    /// manipulate a list while itterating through it
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class UpdateList<T> : IEnumerable<T>
    {
        /// <summary>
        /// The list of objects maintained by updatelist
        /// </summary>
        List<T> objects = new List<T>();

        /// <summary>
        /// The list of objects added by updatelist
        /// </summary>
        List<T> objectsToAdd = new List<T>();

        /// <summary>
        /// The list of objects remvoed bu update list
        /// </summary>
        List<T> objectsToRemove = new List<T>();

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateList() { }

        /// <summary>
        /// Adds and removes objects added to the objectsToAdd and objectsToRemove
        /// lists
        /// </summary>
        public void Update()
        {
            //Remove objects in removed list
            foreach (T removedObject in objectsToRemove)
                objects.Remove(removedObject);
            // Removals are applied before additions, so an item both removed and added in the same
            // frame stays in the list.
            objectsToRemove.Clear();

            //Add objects int add list
            foreach (T addedObject in objectsToAdd)
                objects.Add(addedObject);
            // Changes are applied here and only here. This must not be called while the list is
            // being enumerated, because it changes the underlying List.
            objectsToAdd.Clear();
        }

        /// <summary>
        /// Adds an object to the ObjectsToAdd list
        /// </summary>
        /// <param name="newObject">The object to add</param>
        public void Add(T newObject)
        {
            // Queued only; the item is not visible to Count, the indexer or enumeration until
            // Update runs.
            objectsToAdd.Add(newObject);
        }

        /// <summary>
        /// Adds an object to the objectToRemove list
        /// </summary>
        /// <param name="objectToRemove">The object to remove</param>
        public void Remove(T objectToRemove)
        {
            // Queued only. List.Remove drops just the first match, so a duplicate entry needs one
            // Remove call per copy.
            objectsToRemove.Add(objectToRemove);
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns the list iterator fo the objects list
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the live list. Add and Remove are safe during this loop because they only
            // touch the queues.
            return objects.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the list iterator fo the objects list
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// The Number of objects being holded by the list
        /// </summary>
        public int Count
        {
            get { return objects.Count; }
        }


        /// <summary>
        /// The indexer bypasses the queues; setting an element takes effect immediately.
        /// </summary>
        public T this[int index]
        {
            get { return objects[index]; }
            set { objects[index] = value; }
        }
    }
}
