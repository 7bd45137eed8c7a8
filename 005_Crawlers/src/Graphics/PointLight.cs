using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Misc;
using TorlaVex;

namespace Crawlers.Graphics {
    /// <summary>
    /// A simple point light effect data class.
    /// </summary>
    internal class PointLight {
        #region Fields

        private GameWorld world;
        private Vector4 position;
        private float maxRange;

        private LightUpState lightUpState;
        private float currentRange;
        private float lightUpTime;
        private float currentTime;
        private float chaseSpeed;

        #endregion

        #region Constructor

        public PointLight(GameWorld world, int lightID) {
            this.world = world;
            LightID = lightID;

            On = true;
            Position = Vector4.Zero;
            MaxRange = 300;
            Falloff = 2;
            Colour = Color.White;
            currentRange = MaxRange;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves currentRange toward MaxRange or zero according to the active mode; MaxRange itself
        /// is never changed here.
        /// </summary>
        public void Update(float timeStep) {
            if (lightUpState != LightUpState.Idle) {
                if (lightUpState == LightUpState.LightUp || lightUpState == LightUpState.LightDown) {
                    currentTime += timeStep;
                    if (currentTime >= lightUpTime) {
                        if (lightUpState == LightUpState.LightUp) {
                            currentRange = MaxRange;
                        } else {
                            currentRange = 0;
                        }
                        lightUpState = LightUpState.Idle;
                    } else {
                        // Linear ramp: with lightUpTime 2 and currentTime 0.5, a MaxRange of 300
                        // gives 75, or 225 when going down.
                        float percent = currentTime / lightUpTime;
                        currentRange = MaxRange * percent;
                        if (lightUpState == LightUpState.LightDown) {
                            currentRange = MaxRange - currentRange;
                        }
                    }
                } else if (lightUpState == LightUpState.LightChaseUp) {
                    // Covers a fixed fraction of the remaining gap each step, so it only
                    // approaches MaxRange and needs the snap below to finish.
                    currentRange += (MaxRange - currentRange) * chaseSpeed;
                    // Snaps once within chaseSpeed quarter-ranges: at speed 0.2 and MaxRange 300,
                    // that is within 15 units.
                    if (Math.Abs(currentRange - MaxRange) < chaseSpeed * (MaxRange/4f)) {
                        currentRange = MaxRange;
                        lightUpState = LightUpState.Idle;
                    }
                } else if (lightUpState == LightUpState.LightChaseDown) {
                    currentRange -= currentRange * chaseSpeed;
                    // Snaps to zero once below chaseSpeed times MaxRange: 60 units at speed 0.2
                    // and MaxRange 300.
                    if (currentRange <= chaseSpeed * MaxRange) {
                        currentRange = 0;
                        lightUpState = LightUpState.Idle;
                    }
                }
            }
        }

        /// <summary>
        /// Light up over time to full.
        /// </summary>
        public void StartLightUp(float time) {
            // A time of zero or less finishes on the next Update, jumping straight to full range.
            lightUpTime = time;
            lightUpState = LightUpState.LightUp;
            currentTime = 0;
        }

        /// <summary>
        /// Powers down the light over the specified amount of seconds.
        /// </summary>
        public void StartLightDown(float time) {
            lightUpTime = time;
            lightUpState = LightUpState.LightDown;
            currentTime = 0;
        }

        /// <summary>
        /// Chase MaxRange with current range by percentage each step. Resets the current range to 0  if waiting for the light to come up, or MaxRange if waiting for the light to go down.
        /// </summary>
        /// <param name="chaseSpeed">A small number, e.g. 0.2 is a good value. Should be less than 1. A positive value will chase up, a negative value will chase down.</param>
        public void StartLightChase(float chaseSpeed) {
            StartLightChase(chaseSpeed, true);
        }

        /// <summary>
        /// Chase MaxRange with current range by percentage each step. Resets the current range if specified.
        /// </summary>
        /// <param name="chaseSpeed">A small number, e.g. 0.2 is a good value. Should be less than 1. A positive value will chase up, a negative value will chase down.</param>
        public void StartLightChase(float chaseSpeed, bool resetCurrentRange) {
            // Zero counts as chasing down with speed 0; the snap then fires as soon as the range
            // reaches zero.
            if (chaseSpeed > 0) {
                this.chaseSpeed = chaseSpeed;
                lightUpState = LightUpState.LightChaseUp;
                if (resetCurrentRange) {
                    currentRange = 0;
                }
            } else {
                lightUpState = LightUpState.LightChaseDown;
                this.chaseSpeed = -chaseSpeed;
                if (resetCurrentRange) {
                    currentRange = MaxRange;
                }
            }
        }

        /// <summary>
        /// Takes the parameters defined in a light effect and sets them in the supplied EffectParameter structure.
        /// </summary>
        public void SetLightParameters(EffectParameter lightParameter) {
            if (On) {
                Vector4 lightPos = Position;
                world.GetCameraRelativePosition(ref lightPos);

                lightParameter.StructureMembers["position"].SetValue(lightPos);
                lightParameter.StructureMembers["falloff"].SetValue(Falloff);
                lightParameter.StructureMembers["maxRange"].SetValue(currentRange);
                lightParameter.StructureMembers["colour"].SetValue(Colour.ToVector4());
            } else {
                // An off light is sent with zero range and keeps its other shader values.
                lightParameter.StructureMembers["maxRange"].SetValue(0);
            }
        }

        /// <summary>
        /// Set the position. Feels more natural in code.
        /// </summary>
        public void SetPosition(Vector3 newPosition) {
            // W is kept as it is; only the three spatial components change.
            position.X = newPosition.X;
            position.Y = newPosition.Y;
            position.Z = newPosition.Z;
        }

        #endregion

        #region Properties

        public bool On { get; set; }

        public Vector4 Position {
            get { return position; }
            set { position = value; }
        }

        public float X {
            get { return position.X; }
            set { position.X = value; }
        }

        public float Y {
            get { return position.Y; }
            set { position.Y = value; }
        }

        public float Z {
            get { return position.Z; }
            set { position.Z = value; }
        }

        /// <summary>
        /// This float should be 3x default rendered size.
        /// </summary>
        public float MaxRange {
            get { return maxRange; }
            set {
                maxRange = value;
                // Setting MaxRange also jumps the visible range to it, which cuts short any ramp
                // or chase in progress.
                currentRange = maxRange;
            }
        }

        public Color Colour { get; set; } //effect accepts vec4 so convert to vector when assigning

        /// <summary>
        /// Should be around 2.
        /// </summary>
        public float Falloff { get; set; }

        /// <summary>
        /// A convenience property.
        /// </summary>
        public int LightID { get; private set; }

        /// <summary>
        /// Refers to a linked property.
        /// </summary>
        public object Tag { get; set; }

        enum LightUpState {
            Idle,
            LightUp,
            LightDown,
            LightChaseUp,
            LightChaseDown,
        }

        #endregion
    }
}
