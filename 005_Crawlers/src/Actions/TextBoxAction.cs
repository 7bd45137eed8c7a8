/*
 * Shows a numbered text box and freezes player controls until the world reports that box closed,
 * then restores controls and ends the action.
 */
namespace Crawlers.Actions
{
	class TextBoxAction : GameAction
	{
		protected int textBoxIndex;

		public TextBoxAction(GameWorld world, int textBoxIndex)
			: base(world)
		{
			this.textBoxIndex = textBoxIndex;
		}

		public override void Update(float timeStep)
		{
			if (!world.IsTextBoxActive(textBoxIndex))
			{
				ControlsManager.PlayerControlsActive = true;
				Active = false;
			}
		}

		public override void DoAction()
		{
			world.SetActiveTextBox(textBoxIndex);

			ControlsManager.PlayerControlsActive = false;
			
			Active = true;
		}
	}
}
