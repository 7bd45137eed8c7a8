/*
 * Tracks the game components that a world adds, so that they are registered with the game together
 * and removed together. AddComponent puts each component both in the local list and in the game's
 * collection. Deinitialize removes them from the game again. Initialize only sets the Initialized
 * flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TorlaVex
{
    public class STWorld
    {
        #region Fields

        protected STGame game;

        protected List<GameComponent> components;

        #endregion

        #region Constructors

        public STWorld(STGame game)
        {
            this.game = game;

            this.components = new List<GameComponent>();
        }

        #endregion

        #region Methods

        public virtual void Initialize()
        {
            this.Initialized = true;
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Deinitialize()
        {
            // Components are removed from the game but kept in the local list, and Initialized is
            // not reset.
            foreach (GameComponent c in components)
            {
                this.game.Components.Remove(c);
            }
        }

        public void AddComponent(GameComponent component)
        {
            components.Add(component);
            // Once it is in the game's collection, the component is handled by the game until
            // Deinitialize removes it.
            this.game.Components.Add(component);
        }

        #endregion

        #region Properties

        public STGame Game
        {
            get
            {
                return this.game;
            }
        }

        public bool Initialized { get; private set; }

        #endregion
    }
}
