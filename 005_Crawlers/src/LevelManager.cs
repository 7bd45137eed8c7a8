/*
 * Level and save-file access over world.StorageManager. Each storage operation opens the
 * container, does its work and closes the container in a finally block. User levels live under
 * UserLevels with a .lvl extension, and saves live under Saves. Story levels are read from the
 * content folder through StorageManager.OpeningTitleStream, without the container. Load methods
 * return null on failure; the other methods with a catch reset the device and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TorlaVex;
using CrawlersData;
using System.Xml.Serialization;
using TorlaVex.FileSystem;
using System.IO;

namespace Crawlers
{
    class LevelManager
    {
        private GameWorld world;

        public LevelManager( GameWorld world )
        {
            this.world = world;
        }

        public void CreateRequiredDirectories()
        {
            // Opened outside the try, so if OpenContainer throws, CloseContainer is not called.
            // Each directory is created only when missing, so repeat calls change nothing.
            world.StorageManager.OpenContainer();
            try
            {
                if ( !world.StorageManager.DirectoryExists( "UserLevels" ) )
                    world.StorageManager.CreateDirectory( "UserLevels" );
                if ( !world.StorageManager.DirectoryExists( "Saves" ) )
                    world.StorageManager.CreateDirectory( "Saves" );
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }
        }

        public string GetUserLevelLocation( string filename )
        {
            // Relative to the storage container: Castle gives UserLevels\Castle.lvl.
            return "UserLevels\\" + filename + ".lvl";
        }

        public string GetStoryLevelLocation( string filename )
        {
            // A path under the game's Content folder, read with OpeningTitleStream rather than
            // through the storage container.
            return "Content\\StoryLevels\\" + filename + ".lvl";
        }

        /// <summary>
        /// Updates the players progress and saves the new values to storage. Progress will be unlocked as well.
        /// </summary>
        /// <param name="completedLevel">The level just completed by the player</param>
        /// <param name="nextLevel">The level that should be played following the completedLevel</param>
        public void UpdatePlayerProgess( string completedLevel, string nextLevel )
        {
            // Does nothing when no progress is loaded; otherwise any exception from
            // SavePlayerProgress reaches the caller.
            if ( world.PlayerProgress != null )
            {
                world.PlayerProgress.LastCompletedLevel = completedLevel;
                world.PlayerProgress.NextLevel = nextLevel;
                SavePlayerProgress( world.PlayerProgress );
            }
        }

        /// <summary>
        /// location is a bare level name; the folder and extension are added here.
        /// </summary>
        public void SaveUserLevelData( string location, LevelData levelData )
        {
            SaveLevelData( GetUserLevelLocation( location ), levelData );
        }

        public void SaveLevelData( string location, LevelData levelData )
        {
            // OpenContainer sits inside the try, so the finally closes the container even when
            // opening fails.
            try
            {
                world.StorageManager.OpenContainer();

                // FileMode.Create replaces any existing file at the same path.
                using ( Stream stream = world.StorageManager.OpenFile( location, FileMode.Create ) )
                {
                    CrawlersData.LevelData.Save( stream, levelData );
                    stream.Close();
                }
            }
            catch ( Exception e )
            {
                // Resets the device and logs to the in-game console before rethrowing, so the
                // caller still sees the failure.
                world.StorageManager.ResetStorageDevice();
                world.Console.Add( "Failed to save level", Color.Red );
                world.Console.Add( e.ToString(), Color.Red );
                levelData = null;
                throw;
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }
        }

        /// <summary>
        /// Loads a level from the storage container.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public LevelData LoadLevelData( string level )
        {
            // Stays null when loading fails, which is how callers learn of the failure; nothing is
            // rethrown.
            LevelData levelData = null;

            try
            {
                world.StorageManager.OpenContainer();
                
                using (
                    Stream stream = world.StorageManager.OpenFile( level, FileMode.Open ) )
                {
                    levelData = CrawlersData.LevelData.Load( stream );
                    stream.Close();
                }
            }
            catch ( Exception e )
            {
                world.StorageManager.ResetStorageDevice();
                world.Console.Add( "Failed to load level", Color.Red );
                world.Console.Add( e.ToString(), Color.Red );
                levelData = null;
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }

            return levelData;
        }

        /// <summary>
        /// Returns a list of file names of user levels
        /// </summary>
        /// <returns></returns>
        public List<string> GetLevelFiles()
        {
            List<string> levelFiles = new List<string>();

            // Returns an empty list without touching the container when no storage device is
            // ready.
            if ( !world.StorageManager.StorageDeviceReady )
                return levelFiles;

            try
            {
                world.StorageManager.OpenContainer();
                // The wildcard pattern becomes UserLevels\*.lvl, matching every user level file.
                string[] files = world.StorageManager.GetFileNames( GetUserLevelLocation( "*" ) );
                levelFiles.AddRange( files );
            }
            catch ( Exception e )
            {
                // Errors go to the system console here, not the in-game console, and are rethrown
                // after the device reset.
                Console.WriteLine( e.ToString() );
                world.StorageManager.ResetStorageDevice();
                throw;
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }

            return levelFiles;
        }

        public List<string> GetStockLevelFiles()
        {
            // Fixed names without folder or extension. A new list is built on every call, so
            // callers may change it freely.
            List<string> levelFiles = new List<string>();

            // static list of stock levels
            levelFiles.Add( @"A Sea of Hope" );
            levelFiles.Add( @"Bottleneck" );
            levelFiles.Add( @"Corridor" );
            levelFiles.Add( @"Dark Temple" );
            levelFiles.Add( @"De moat ion" );
            levelFiles.Add( @"Four Corners" );
            levelFiles.Add( @"River Crossing" );
            levelFiles.Add( @"Rocky Pebbles" );
            levelFiles.Add( @"Spiral" );
            levelFiles.Add( @"Water Race" );
            return levelFiles;
        }

        public void DeleteLevelFile( string filename )
        {
            try
            {
                world.StorageManager.OpenContainer();
                string filepath = GetUserLevelLocation( filename );

                // Deleting a missing file is a no-op rather than an error.
                if ( world.StorageManager.FileExists( filepath ) )
                    world.StorageManager.DeleteFile( filepath );

            }
            catch ( Exception e )
            {
                Console.WriteLine( e.ToString() );
                world.StorageManager.ResetStorageDevice();
                throw;
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }
        }

        public List<PlayerProgress> GetPlayerSaves()
        {
            List<PlayerProgress> progress = new List<PlayerProgress>();

            try
            {
                world.StorageManager.OpenContainer();
                // Reads every file in the Saves folder. One unreadable file aborts the whole scan,
                // and the exception is rethrown.
                string[] files = world.StorageManager.GetFileNames( string.Format( "Saves\\" ) );

                foreach ( string filename in files )
                {
                    using ( Stream stream = world.StorageManager.OpenFile( filename, FileMode.Open ) )
                    {
                        PlayerProgress loaded = new PlayerProgress(world);
                        loaded.Load( stream );
                        // Remembering the file name lets SavePlayerProgress write this progress
                        // back to the same file.
                        loaded.SaveLocation = filename;
                        progress.Add( loaded );
                        stream.Close();
                    }
                }
            }
            catch ( Exception e )
            {
                Console.WriteLine( e.ToString() );
                world.StorageManager.ResetStorageDevice();
                throw;
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }

            return progress;
        }

        public void SavePlayerProgress( PlayerProgress progress )
        {
            try
            {
                world.StorageManager.OpenContainer();

                // progress.SaveLocation must be set; FileMode.Create overwrites the previous save
                // at that path.
                using ( Stream stream = world.StorageManager.OpenFile( progress.SaveLocation, FileMode.Create ) )
                {
                    progress.Save( stream );
                    stream.Close();
                }
            }
            catch ( Exception e )
            {
                Console.WriteLine( e.ToString() );
                world.StorageManager.ResetStorageDevice();
                throw;
            }
            finally
            {
                world.StorageManager.CloseContainer();
            }
        }

        public LevelData LoadStoryLevelData( string level ) 
        {
            string filepath = GetStoryLevelLocation( level );
            LevelData levelData = null;

            try
            {
                // No container is opened here, and the device is not reset on failure; errors are
                // logged in-game and null is returned.
                using( Stream stream = StorageManager.OpeningTitleStream( filepath ) )
                {
                    levelData = LevelData.Load( stream );
                    stream.Close();
                }
            }
            catch ( Exception e )
            {
                world.Console.Add( "Failed to load level", Color.Red );
                world.Console.Add( e.ToString(), Color.Red );
            }

            return levelData;
        }
    }
}
