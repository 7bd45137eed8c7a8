/*
 * Text box with a regioned background from the TextBox texture, each edge region set to 0.3. After
 * the base update, a next-page press advances only once the current page is finished, and the box
 * hides itself after the last page.
 */
using TorlaVex;
using TorlaVex.Graphics;
using TorlaVex.Misc.GameTextBox;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Crawlers.UI
{
    class CrawlersTextBox : GameTextBox
    {
        public CrawlersTextBox( STGame game, Vector2 position, Vector2 size )
            : base( game, position, size )
        {
            background = new RegionedTexture( game.Textures[ "TextBox" ] );
            background.LeftRegion = 0.3f;
            background.RightRegion = 0.3f;
            background.TopRegion = 0.3f;
            background.BottomRegion = 0.3f;
        }

        public override void Update( GameTime time )
        {
            base.Update( time );

            if ( CurrentPageFinished() && ControlsManager.IsNextPagePressed() )
            {
                Next();

                if ( FinishedLastPage() )
                    Visible = false;
            }     
        }


    }
}
