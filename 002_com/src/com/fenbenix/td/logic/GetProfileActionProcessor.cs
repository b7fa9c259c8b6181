/*
 * Builds the profile diff returned at start-up. The diff comes from local storage when no reset
 * hash is pending and saved profiles are not ignored. Otherwise, or when loading reports failure,
 * it comes from a default profile asset, which may be JSON or compressed bytes. After parsing, the
 * default diff gets the pending reset hash as SyncHash, plus a Name and an AvatarURL. A load that
 * throws clears storage and returns an error without falling back to the default.
 */
using System;
using com.fenbenix.objectmodel;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System.Text;
using UnityEngine;
using System.IO.Compression;

namespace com.fenbenix.td.logic
{
    public class GetProfileActionProcessor : IActionProcessor
    {
        public const string DEFAULT_PROFILE_FILE = "TextResources/Profiles/default_profile";

        public object Process(ServerAction action)
        {
            ReturnActionResult returnActionResult =
                new ReturnActionResult {Type = ServerActionTypes.GetProfile};
            string resetHash = ProfileStorage.Instance.GetResetSyncHash();

            bool loadFromLocalError = true;

            if (resetHash == null && !MockServer.Instance.ignoreSavedProfileOnStart)
            {
                DifferenceTreeNode loadedData = null;
                
                try
                {
                    // TryLoad returning false sends control to the default profile below; true
                    // with data returns the stored diff unchanged.
                    loadFromLocalError = !ProfileStorage.Instance.TryLoad(out loadedData);
                }
                catch(Exception ex)
                {
                    ProfileStorage.Instance.Clear();
                    // Resetting the flag after a throw skips the default profile, so the result
                    // carries only the error and no diff is assigned.
                    loadFromLocalError = false;
					loadedData = null;
                    returnActionResult.Error = new ServerError
                    {
                        Id = 1488,
                        Message = ex.Message
                    };
                }
				
                if (loadedData != null)
                {
                    returnActionResult.ModelDiff = loadedData;
                }
        	}

            // This branch is also reached when a reset hash is pending or MockServer's
            // ignoreSavedProfileOnStart is set, because the flag starts true.
            if (loadFromLocalError)
            {
                try
                {
                    TextAsset textAsset;

                    if (MockServer.Instance.defaultProfile != null)
                    {
                        textAsset = MockServer.Instance.defaultProfile;
                    }
                    else
                    {
                        textAsset = (TextAsset)Resources.Load(DEFAULT_PROFILE_FILE);
                    }

                    string textData = textAsset.text;
                    // Text that is not JSON is treated as compressed data: the raw bytes are
                    // decompressed and read as UTF-8.
                    if (!NetUtility.IsJson(textData))
                    {
                        byte[] unziped = NetUtility.Zip(textAsset.bytes, CompressionMode.Decompress);
                        textData = Encoding.UTF8.GetString(unziped);
                    }
                    returnActionResult.ModelDiff = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(textData);
                }
                catch(Exception ex)
                {
                    Debug.LogError(ex);
                    returnActionResult.Error = new ServerError { Id = 102, Message = ex.Message };
                    returnActionResult.ModelDiff = null;
                }

                if (returnActionResult.ModelDiff != null)
                {
                    if (resetHash != null)
                    {
                        //save current sync key
                        UpdateProfileProperty(returnActionResult.ModelDiff, "SyncHash", resetHash);
                        // The stored reset hash is cleared only after it has been written into a
                        // parsed default profile.
                        ProfileStorage.Instance.SetResetSyncHash(null);
                    }

                    //Fix corrupted data
                    UpdateProfileProperty(returnActionResult.ModelDiff, "Name", GetExternalName());
                    // Name and AvatarURL are overwritten only on this default-profile path; a diff
                    // loaded from storage keeps its own values.
                    UpdateProfileProperty(returnActionResult.ModelDiff, "AvatarURL", "local");
                }
            }
            return returnActionResult;

        }

        /// <summary>
        /// Sets the Data of the named child node, first appending a new child with that name when
        /// the lookup returns null.
        /// </summary>
        private void UpdateProfileProperty(DifferenceTreeNode diff, string propertyName, string data)
        {
            DifferenceTreeNode diffNode = diff[propertyName];

            if (diffNode == null)
            {
                diffNode = new DifferenceTreeNode { Name = propertyName };
                diff.Children.Add(diffNode);
            }

            diffNode.Data = data;        
        }

        /// <summary>
        /// Steam logins use the Steam user name; every other login type gets a fixed literal name.
        /// </summary>
        private string GetExternalName()
        {
            if (ProfileManager.LoginType == LoginTypes.Steam)
            {
                return SteamAPIProxy.Instance.GetUserName();
            }

            return "TestPalyer";
        }
    }
}
