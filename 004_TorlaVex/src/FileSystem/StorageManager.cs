/*
 * Game component that gets an XNA storage device through the selector and forwards file and
 * directory operations to one open storage container. A device is requested either blocking or
 * with a callback. OpenContainer then waits for the container and takes the ThreadLock, which
 * CloseContainer releases, so each open is paired with a close. The file methods all need a
 * container to be open. Any storage device change clears the stored device, which must then be
 * requested again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using System.IO;
using TorlaVex.Misc;

namespace TorlaVex.FileSystem
{
    public class StorageManager : STGameComponent
    {
        public StorageManager(STGame game)
            : base(game)
        {
            // Taken in OpenContainer and released in CloseContainer.
            key = new ThreadLock();

            // Static event, so a change to any storage device clears this manager's device.
            StorageDevice.DeviceChanged += OnDeviceChanged;
        }


        /// <summary>
        /// Reads files deployed with the title and needs no storage device or container.
        /// </summary>
        public static Stream OpeningTitleStream(string name)
        {
            return TitleContainer.OpenStream(name);
        }

        public void OpenContainer()
        {
            // Uses the container name configured on the game.
            OpenContainer(this.STGame.StorageContainerName);
        }

        public void OpenContainer(string name)
        {
            // The lock stays held after this method returns, until CloseContainer. A device must
            // already have been obtained by one of the request methods.
            key.Lock();

            IAsyncResult asyncContainerOpen = storageDevice.BeginOpenContainer(name, null, null);
            // Blocks the calling thread until the container is open.
            asyncContainerOpen.AsyncWaitHandle.WaitOne();

            container = storageDevice.EndOpenContainer(asyncContainerOpen);
            asyncContainerOpen.AsyncWaitHandle.Close();
        }

        public void CloseContainer()
        {
            // Disposes only a live container. The lock is released in every case.
            if (container != null && !container.IsDisposed)
            {
                container.Dispose();
            }
            container = null;

            key.Unlock();
        }

        public Stream OpenFile(string name, FileMode fileMode)
        {
            return container.OpenFile(name, fileMode);
        }

        public void CreateDirectory(string name)
        {
            container.CreateDirectory(name);
        }
        public void CreateFile(string name)
        {
            container.CreateFile(name);
        }
        public void DeleteDirectory(string name)
        {
            container.DeleteDirectory(name);
        }
        public void DeleteFile(string name)
        {
            container.DeleteFile(name);
        }
        public bool DirectoryExists(string name)
        {
            return container.DirectoryExists(name);
        }
        public bool FileExists(string name)
        {
            return container.FileExists(name);
        }
        public string[] GetDirectoryNames()
        {
            return container.GetDirectoryNames();
        }
        public string[] GetDirectoryNames(string searchPattern)
        {
            return container.GetDirectoryNames(searchPattern);
        }
        public string[] GetFileNames()
        {
            return container.GetFileNames();
        }
        public string[] GetFileNames(string searchPattern)
        {
            return container.GetFileNames(searchPattern);
        }

        public void RequestStorageDeviceSync()
        {
            // Nothing is requested while STGuide reports the guide as visible, and the caller gets
            // no signal of this.
            if (STGuide.IsVisible){
                #region Error
                return;
                #endregion
            }

            RequestingStorageDevice = true;

            storageDeviceRequest = Microsoft.Xna.Framework.Storage.StorageDevice.BeginShowSelector(
                 null, null);
            storageDeviceRequest.AsyncWaitHandle.WaitOne();
            storageDevice = Microsoft.Xna.Framework.Storage.StorageDevice.EndShowSelector(storageDeviceRequest);
            RequestingStorageDevice = false;

            storageDeviceRequest.AsyncWaitHandle.Close();
        }

        /// <summary>
        /// Non-blocking variant. It returns false without starting while the guide is visible, and
        /// returns true once the selector has been started.
        /// </summary>
        public bool RequestStorageDevice(AsyncCallback callback)
        {
            if (STGuide.IsVisible)
            {
                #region Error
                return false;
                #endregion
            }
            requestCallback = callback;
            RequestingStorageDevice = true;

            storageDeviceRequest = Microsoft.Xna.Framework.Storage.StorageDevice.BeginShowSelector(
                 new AsyncCallback(StorageDeviceRequestCallback), null);
            #region Error
            return true;
            #endregion
        }


        /// <summary>
        /// Stores the chosen device before calling the caller's callback, so that callback can
        /// already read HasStorageDevice and StorageDeviceReady.
        /// </summary>
        private void StorageDeviceRequestCallback(IAsyncResult result)
        {
            storageDevice = Microsoft.Xna.Framework.Storage.StorageDevice.EndShowSelector(result);
            RequestingStorageDevice = false;
            requestCallback(result);
        }

        public void ResetStorageDevice()
        {
            storageDevice = null;
        }

        private void OnDeviceChanged(object sender, EventArgs e)
        {
            ResetStorageDevice();
        }

        /// <summary>
        /// True from the start of a selector request until its result is stored.
        /// </summary>
        public bool RequestingStorageDevice { get; private set; }

        public bool HasStorageDevice
        {
            get
            {
                return storageDevice != null;
            }
        }

        /// <summary>
        /// Unlike HasStorageDevice, this also requires the device to still be connected.
        /// </summary>
        public bool StorageDeviceReady
        {
            get
            {
                return storageDevice != null && storageDevice.IsConnected;
            }
        }

        IAsyncResult storageDeviceRequest;
        private StorageDevice storageDevice;
        private ThreadLock key;
        private AsyncCallback requestCallback;
        
        private StorageContainer container;
    }
}
