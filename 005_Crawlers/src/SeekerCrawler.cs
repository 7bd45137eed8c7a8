/*
 * An enemy crawler moves by setting the same direction and dig flags that player input would set,
 * and Update turns those flags into move or dig calls. UpdateAI runs a three-state machine.
 * Seeking wanders along random short paths. ChasingPlayer re-plans toward the player each tick
 * while the player is in sight. SeekingPlayer walks to the cell where the player was last seen
 * until a timeout or until the path runs out. Setting AIState runs the new state's entry step only
 * on an actual change, and all planning keeps out of the queen's lair cell and its neighbours.
 */
using System;
using System.Collections.Generic;
using TorlaVex.Misc;
using TorlaVex.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Crawlers
{
	class SeekerCrawler : DungeonCrawler
	{
		protected enum SeekerState
		{
			Seeking,
			SeekingPlayer,
			ChasingPlayer
		};

		/// <summary>
		/// Shared by all seekers; Draw darkens it 30% toward black for a dead seeker.
		/// </summary>
		public static Color SEEKER_BASE_COLOUR = Color.Red;

		/// <summary>
		/// Name of the cue variable that receives growlPitch when chasing starts.
		/// </summary>
		const string CUE_VAR_PITCH = "Pitch";

		float deadTime = 0;

		/// <summary>
		/// When false, Update and UpdateAI both return early, freezing movement, sound and AI;
		/// ToggleActive flips it.
		/// </summary>
		bool seekerActive = true;

		/// <summary>
		/// Normally changed through AIState so entry steps run; KillCrawler and the kill branch in
		/// Update assign it directly, which skips EnterSeekingState.
		/// </summary>
		protected SeekerState seekerState = SeekerState.Seeking;
		protected SeekerState previousSeekerState = SeekerState.Seeking;

		// respawning
		List<WorldCell> openCells = new List<WorldCell>();
		float respawnTime = 4f;

		AI.CrawlersPath path;

		// direction
		bool leftPressed;
		/// <summary>
		/// Together with leftPressed, these are the movement intents set by MoveSeeker and
		/// SeekerDig and read by Update each frame; they stay set until the next such call, and at
		/// most one direction is on.
		/// </summary>
		bool rightPressed;
		bool upPressed;
		bool downPressed;
		bool digPressed;

		/// <summary>
		/// Sight radius in cells: CanSeeCell compares squared distance to maxSight squared, so with
		/// 10 a target 6 across and 8 down (36 + 64 = 100) is still in range.
		/// </summary>
		protected int maxSight = 10;

		/// <summary>
		/// Maximum cost passed to FindPossiblePaths while wandering.
		/// </summary>
		protected int seekPathLength = 10;

		// search for player
		WorldCell playersLastKnownPosition;
		float timeSincePlayerSeen;
		/// <summary>
		/// Seconds SeekingPlayer keeps searching after the last sighting before falling back to
		/// Seeking.
		/// </summary>
		float timeToSeekPlayer = 10;

		/// <summary>
		/// Scratch list of cells planning may not enter, rebuilt on every FindPath and
		/// FindPossiblePaths call.
		/// </summary>
		List<WorldCell> excludeCells = new List<WorldCell>();

		Cue ambientCue;
		Cue seekerDeathCue;
		Cue spottedCue;

		/// <summary>
		/// Picked once at construction and written to the growl cue each time chasing starts.
		/// </summary>
		int growlPitch;

		public SeekerCrawler(GameWorld world, GameGameStateObject gameState)
			: base(world, gameState)
		{
			moveTime = 0.3f;

			digAbillity = 5;

			path = new AI.CrawlersPath(world, gameState.WorldGrid);

			renderCommand = world.GetNewSeekerRenderCommand();

			ambientCue = world.SoundSystem.GetCue("SeekerAmbient");
			seekerDeathCue = world.SoundSystem.GetCue("SeekerDeath");
			spottedCue = world.SoundSystem.GetCue("Growl");

			growlPitch = STMaths.RandomInt(-25, 26);

			// Seeking already equals the field's initial value, so this assignment does not run
			// EnterSeekingState.
			AIState = SeekerState.Seeking;
		}

		public override void Dispose()
		{
			base.Dispose();

			renderCommand.Dispose();

			world.SoundSystem.RemoveCue(ambientCue);
		}

		public override void Update(GameTime timeStep)
		{
			if (state == CrawlerState.Dead)
				return;

			if (!seekerActive)
				return;

			// With digPressed set, the same direction flags drive the Dig calls instead of the
			// Move calls.
			if (digPressed)
			{
				if (leftPressed)
					DigLeft();
				if (rightPressed)
					DigRight();
				if (upPressed)
					DigUp();
				if (downPressed)
					DigDown();
			}
			else
			{
				if (leftPressed)
					MoveLeft();
				if (rightPressed)
					MoveRight();
				if (upPressed)
					MoveUp();
				if (downPressed)
					MoveDown();
			}

			// A cue that has finished or was never started is replayed, so the ambient sound
			// loops; the second check then feeds the current position to a playing cue.
			if (ambientCue == null || !ambientCue.IsPlaying)
				world.SoundSystem.PlayCue(ref ambientCue, Position);
			if (ambientCue != null && ambientCue.IsPlaying)
				world.SoundSystem.UpdateCue(ambientCue, Position);

			// Touching a living player kills it, and the seeker drops its path and goes straight
			// back to Seeking.
			if (gameGameState.IsPlayerInCell(XIndex, YIndex)
				&& gameGameState.Player.State != CrawlerState.Dead)
			{
				gameGameState.KillPlayer();

				path.Clear();

				seekerState = SeekerState.Seeking;
			}

			gameState.WorldGrid.SetAreaChanged(XIndex, YIndex, 1);

			base.Update(timeStep);
		}

		public override void UpdateAI(float timeStep)
		{
			if (state == CrawlerState.Dead)
				return;

			if (!seekerActive)
				return;

			switch (AIState)
			{
				case SeekerState.Seeking:
					UpdateSeekingState(timeStep);
					break;
				case SeekerState.SeekingPlayer:
					UpdateSeekingPlayerState(timeStep);
					break;
				case SeekerState.ChasingPlayer:
					UpdateChasingPlayerState(timeStep);
					break;
			}
		}

		#region Behaviour states

		#region Seeking

		void EnterSeekingState()
		{
			path.Clear();
		}

		void UpdateSeekingState(float timeStep)
		{
			bool playerInCell = gameGameState.IsPlayerInCell(XIndex, YIndex);
			bool seePlayer = playerInCell || CanSeePlayer();
			bool playerInLair = gameGameState.IsPlayerInLair();

			// A player inside the lair is never chased, even when seen.
			if (seePlayer && !playerInLair)
			{
				AIState = SeekerState.ChasingPlayer;

				return;
			}
			else if (path.PathLength == 0 && !FindPossiblePaths(seekPathLength, true, false))
			{
				// Fallback when no path is queued: first a walk through unvisited cells, then the
				// same walk allowed to dig through earth, and then a walk that may revisit cells;
				// if all three fail, FollowPath finds an empty path and does nothing.
				if (!FindPossiblePaths(seekPathLength, true, true))
					FindPossiblePaths(seekPathLength, false, false);
			}

			FollowPath();
		}

		#endregion Seeking

		#region Seeking Player

		void EnterSeekingPlayerState()
		{
			path.Clear();

			// Tries a walking route to the last known cell, then one that may dig; if both fail
			// the seeker returns to Seeking, and that entry step clears the path.
			if (!FindPath(playersLastKnownPosition.XIndex, playersLastKnownPosition.YIndex, false))
			{
				if (!FindPath(playersLastKnownPosition.XIndex, playersLastKnownPosition.YIndex, true))
				{
					world.Console.Add("Unable to find path to last known player location");
					
					AIState = SeekerState.Seeking;
				}
			}
		}

		void UpdateSeekingPlayerState(float timeStep)
		{
			bool playerInCell = gameGameState.IsPlayerInCell(XIndex, YIndex);
			bool playerInLair = gameGameState.IsPlayerInLair();

			if ((playerInCell || CanSeePlayer()) && !playerInLair)
			{
				AIState = SeekerState.ChasingPlayer;

				return;
			}

			timeSincePlayerSeen += timeStep;

			if (timeSincePlayerSeen > timeToSeekPlayer)
			{
				AIState = SeekerState.Seeking;

				return;
			}
			else if (path.PathLength == 0)
			{
				// An empty path means the route to the last known cell is used up, so searching
				// ends.
				AIState = SeekerState.Seeking;

				return;
			}

			FollowPath();
		}

		#endregion Seeking Player

		#region Chasing Player

		void EnterChasingPlayerState()
		{
			world.SoundSystem.PlayCue(ref spottedCue, Position);
			// The pitch is set on the cue instance that PlayCue has just produced.
			spottedCue.SetVariable(CUE_VAR_PITCH, growlPitch);

			UpdatePlayersLastKnownPosition();
		}

		void UpdateChasingPlayerState(float timeStep)
		{
			bool playerInCell = gameGameState.IsPlayerInCell(XIndex, YIndex);
			bool playerInLair = gameGameState.IsPlayerInLair();

			if ((playerInCell || CanSeePlayer()) && !playerInLair)
				UpdatePlayersLastKnownPosition();
			else
			{
				if (playerInLair)
					AIState = SeekerState.Seeking;
				else
					AIState = SeekerState.SeekingPlayer;

				return;
			}

			// follow
			if (!playerInCell)
			{
				// Re-plans toward the player's current cell every AI tick, walking first and then
				// digging. FollowPath still runs after both attempts fail, and then follows
				// whatever path the new state's entry step left.
				if (!FindPath(gameGameState.Player.XIndex, gameGameState.Player.YIndex, false))
				{
					if (!FindPath(gameGameState.Player.XIndex, gameGameState.Player.YIndex, true))
					{
						world.Console.Add("Failed to chase player");
						
						if (playerInLair)
							AIState = SeekerState.Seeking;
						else
							AIState = SeekerState.SeekingPlayer;
					}
				}

				FollowPath();
			}
		}

		#endregion Chasing Player

		public bool IsChasingPlayer
		{
			get { return seekerState == SeekerState.ChasingPlayer; }
		}

		#endregion Behaviour states

		protected SeekerState AIState
		{
			get { return seekerState; }
			set
			{
				// Entry steps can assign AIState themselves (EnterSeekingPlayerState falls back to
				// Seeking), which nests a second transition inside this setter.
				SeekerState oldState = seekerState;

				seekerState = value;

				if (oldState != seekerState)
				{
					switch (seekerState)
					{
						case SeekerState.Seeking:
							EnterSeekingState();
							break;
						case SeekerState.SeekingPlayer:
							EnterSeekingPlayerState();
							break;
						case SeekerState.ChasingPlayer:
							EnterChasingPlayerState();
							break;
					}
				}
			}
		}

		/// <summary>
		/// "SeekingPlayer" has no case of its own, so it and any unknown text map to Seeking.
		/// </summary>
		private SeekerState GetSeekerStateFromString(string state)
		{
			switch (state)
			{
				case "Seeking":
					return SeekerState.Seeking;
				case "ChasingPlayer":
					return SeekerState.ChasingPlayer;
				default:
					return SeekerState.Seeking;
			}
		}

		public override void Draw(GameTime timeStep)
		{
			if (gameState.WorldGrid.IsCellHidden(XIndex, YIndex))
				return;

			Color colour = SEEKER_BASE_COLOUR;

			if (state == CrawlerState.Dead)
				colour = Color.Lerp(colour, Color.Black, 0.3f);

			// With XNA's row-vector matrices this rotates about Y by the facing angle, then scales
			// by 30, then moves to Position.
			Matrix worldMat = Matrix.CreateRotationY(directionAngle) * Matrix.CreateScale(30f) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);

			renderCommand.World = worldMat;
			renderCommand.Colour = colour.ToVector4();

			world.AddRenderCommand(renderCommand);
		}

		public override void Draw2D()
		{
			base.Draw2D();
		}

		public float RespawnTime
		{
			get { return respawnTime; }
			set { respawnTime = value; }
		}

		public void ToggleActive()
		{
			seekerActive = !seekerActive;
		}

		public override void KillCrawler()
		{
			base.KillCrawler();

			deadTime = 0;

			// Assigned directly, so no entry step runs; the path is emptied here instead.
			seekerState = SeekerState.Seeking;

			path.PathCells.Clear();
		}

		protected bool CanSeeQueen()
		{
			if (gameGameState.Queen.State == CrawlerState.Dead)
				return false;

			return CanSeeCell(gameGameState.Queen.XIndex, gameGameState.Queen.YIndex);
		}

		protected bool CanSeePlayer()
		{
			if (gameGameState.Player.State == CrawlerState.Dead)
				return false;

			return CanSeeCell(gameGameState.Player.XIndex, gameGameState.Player.YIndex);
		}

		private bool CanSeeCell(int x, int y)
		{
			int targetX = x;
			int targetY = y;

			// The target indices pass through GetRelativeIndices with the seeker's cell first, and
			// the adjusted values are used for both the distance test and the line of sight.
			gameState.WorldGrid.GetRelativeIndices(XIndex, YIndex, ref targetX, ref targetY);

			float cx = Math.Abs(XIndex - targetX), cy = Math.Abs(YIndex - targetY);
			float cost = cx * cx + cy * cy;

			if (cost <= maxSight * maxSight && gameState.WorldGrid.HasPassableLineOfSight(XIndex, YIndex, targetX, targetY))
				return true;

			return false;
		}

		private void UpdatePlayersLastKnownPosition()
		{
			// A moving player is recorded at the cell it is stepping into rather than the one it
			// is leaving.
			if (gameGameState.Player.State == CrawlerState.Moving)
				playersLastKnownPosition = gameState.WorldGrid[gameGameState.Player.TargetX, gameGameState.Player.TargetY];
			else playersLastKnownPosition = gameState.WorldGrid[gameGameState.Player.XIndex, gameGameState.Player.YIndex];

			timeSincePlayerSeen = 0;
		}

		/// <summary>
		/// Queues a step to the neighbour in currentDirection if that cell exists and is passable,
		/// and returns whether a step was queued.
		/// </summary>
		bool MoveSeekerInCurrentDirection()
		{
			WorldCell nextCell = null;

			switch (currentDirection)
			{
				case Direction.Left:
					nextCell = gameState.WorldGrid[XIndex - 1, YIndex];
					break;
				case Direction.Right:
					nextCell = gameState.WorldGrid[XIndex + 1, YIndex];
					break;
				case Direction.Up:
					nextCell = gameState.WorldGrid[XIndex, YIndex - 1];
					break;
				case Direction.Down:
					nextCell = gameState.WorldGrid[XIndex, YIndex + 1];
					break;
			}

			if (nextCell != null && gameState.WorldGrid.IsCellPassable(nextCell.XIndex, nextCell.YIndex))
			{
				MoveSeeker(nextCell);
				return true;
			}

			return false;
		}

		void MoveSeeker(WorldCell cell)
		{
			int nextX = cell.GetRelativeXIndex(XIndex);
			int nextY = cell.GetRelativeYIndex(YIndex);

			MoveSeeker(nextX, nextY);
		}

		void MoveSeeker(int nextX, int nextY)
		{
			digPressed = false;
			leftPressed = false;
			rightPressed = false;
			upPressed = false;
			downPressed = false;

			// Clears all flags and cancels pending actions so that only the new direction applies.
			CancelAll();

			// Only one flag is set, and x is checked before y: a seeker at (3,4) heading for (4,5)
			// presses right only. Equal coordinates leave every flag clear, so the seeker stays
			// put.
			if (XIndex < nextX)
				rightPressed = true;
			else if (XIndex > nextX)
				leftPressed = true;
			else if (YIndex < nextY)
				downPressed = true;
			else if (YIndex > nextY)
				upPressed = true;
		}

		void SeekerDig(WorldCell cell)
		{
			int nextX = cell.GetRelativeXIndex(XIndex);
			int nextY = cell.GetRelativeYIndex(YIndex);

			SeekerDig(nextX, nextY);
		}

		/// <summary>
		/// Picks the direction the same way as MoveSeeker but with digPressed on, and without
		/// calling CancelAll.
		/// </summary>
		void SeekerDig(int nextX, int nextY)
		{
			digPressed = true;

			leftPressed = false;
			rightPressed = false;
			upPressed = false;
			downPressed = false;

			if (XIndex < nextX)
				rightPressed = true;
			else if (XIndex > nextX)
				leftPressed = true;
			else if (YIndex < nextY)
				downPressed = true;
			else if (YIndex > nextY)
				upPressed = true;
		}

		public override void DigComplete()
		{

		}

		protected override void CrawlerKilled()
		{
			world.SoundSystem.PlayCue(ref seekerDeathCue, Position);
		}

		public bool FindPath(int goalX, int goalY, bool allowDig)
		{
			int xIndex = XIndex;
			int yIndex = YIndex;

			// While a step is in progress, planning starts from the cell being entered so the
			// route joins up with the current move.
			if (state == CrawlerState.Moving)
			{
				xIndex = targetX;
				yIndex = targetY;
			}

			// Earth counts as passable for this search only and is reset right after it, so later
			// searches walk by default.
			if (allowDig)
				path.AddPassableState(WorldCell.CellState.Earth);

			excludeCells.Clear();

			WorldCell cell = gameGameState.Queen.LairCell;

			if (cell != null)
			{
				excludeCells.Add(cell);
				gameState.WorldGrid.GetNeighbourCells(cell.XIndex, cell.YIndex, ref excludeCells, false);
			}

			bool success = path.FindPath(xIndex, yIndex, goalX, goalY, excludeCells);

			if (allowDig)
				path.SetPassableStatesToDefault();

			return success;
		}

		public bool FindPossiblePaths(int maxCost, bool excludeVisitedCells, bool allowDig)
		{
			bool success;
			int xIndex = XIndex;
			int yIndex = YIndex;

			if (state == CrawlerState.Moving)
			{
				xIndex = targetX;
				yIndex = targetY;
			}

			if (allowDig)
				path.AddPassableState(WorldCell.CellState.Earth);

			excludeCells.Clear();

			WorldCell cell = gameGameState.Queen.LairCell;

			if (cell != null)
			{
				excludeCells.Add(cell);
				gameState.WorldGrid.GetNeighbourCells(cell.XIndex, cell.YIndex, ref excludeCells, false);
			}

			if (excludeVisitedCells)
			{
				for (int i = 0; i < LastVistedCells.Count; i++)
					excludeCells.Add(LastVistedCells[i]);
			}

			// On success with end points, one end is chosen at random; for example, with 3 end
			// points the index comes from RandomInt(0, 3). Success with no end points clears the
			// path.
			success = path.FindPossiblePaths(xIndex, yIndex, maxCost, excludeCells);

			if (allowDig)
				path.SetPassableStatesToDefault();

			if (!success)
				return false;
			else if (path.PathEndPointCount > 0)
			{
				int i = STMaths.RandomInt(0, path.PathEndPointCount);

				path.SetPathToPossiblePath(i);
			}
			else
				path.Clear();

			return success;
		}

		protected void FollowPath()
		{
			if (path.PathLength > 0)
			{
				WorldCell nextCell = path.NextCell();

				// If the seeker already stands on the head cell, that cell is popped and the next
				// one is used; a path emptied this way ends the step.
				if (XIndex == nextCell.XIndex && YIndex == nextCell.YIndex)
				{
					path.RemoveNext();

					if (path.PathLength == 0)
						return;

					nextCell = path.NextCell();
				}

				// Passable cells are walked into and diggable ones dug. Any other cell discards
				// the whole path, so Seeking re-plans and SeekingPlayer gives up on the next tick.
				if (gameState.WorldGrid.IsCellPassable(nextCell.XIndex, nextCell.YIndex))
					MoveSeeker(nextCell);
				else if (gameState.WorldGrid.IsCellDiggable(nextCell.XIndex, nextCell.YIndex))
					SeekerDig(nextCell);
				else
					path.PathCells.Clear();
			}
		}
	}
}
