using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TorlaVex.Physics
{
    /// <summary>
    /// Maintains the list of Rigid BODIES being updated within the game
    /// Use this to access or modify a body
    /// </summary>
    public class BodyManager
    {
        //BODY GENERAL*******************************************************
        //The game this body manager is created by
        STGame game;

        //The list of bobies created by this manager
        List<Body> bodies;

        //The id to be assigned to bodies grows with each body
        //created
        uint nextBodyID = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public BodyManager(STGame game)
        {
            this.game = game;
            bodies = new List<Body>();
        }

        /// <summary>
        /// Updates all the bodies in bodies
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //update the each body as long as theyre enabled
            foreach (Body body in bodies)
            {
                // A disabled body is skipped but stays in the list.
                if (body.Enabled)
                    body.Update(gameTime);
            }
        }

        /// <summary>
        /// Adds a new body into the body mangers list
        /// </summary>
        /// <param name="body"></param>
        public void Add(Body body)
        {
            // Adding or removing bodies during Update would invalidate the foreach enumerator and
            // throw.
            bodies.Add(body);
        }

        /// <summary>
        /// Removees a body from the body mangers liist
        /// </summary>
        /// <param name="body"></param>
        public void Remove(Body body)
        {
            bodies.Remove(body);
        }

        /// <summary>
        /// Returns the next new body in the list, with a unique ID
        /// </summary>
        /// <returns></returns>
        public Body CreateBody()
        {
            // IDs start at 1 and increase with every call; they are never reused, including after
            // Remove.
            Body body = new Body(nextBodyID++);
            Add(body);
            return body;
        }

        /// <summary>
        /// The indexer to access a body within the list
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal Body this[int index]
        {
            get { return bodies[index]; }
        }

        /// <summary>
        /// The list of the bodies maintained
        /// </summary>
        public IEnumerable<Body> Bodies
        {
            // This exposes the live list; callers can cast it back to List and change it.
            get { return bodies; }
        }

        /// <summary>
        /// The Number of holded by the list
        /// </summary>
        public int Count
        {
            get { return bodies.Count; }
        }
    }
}
