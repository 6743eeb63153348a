/*
 * Hooks a static login-success handler onto the login service when this component is enabled. The
 * handler checks that the save service, its player data and the logged-in user ID are all present,
 * and it logs an error and returns if any is missing.
 */
using System;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SaveFacebookIdOnLogin : MonoBehaviour
    {
        private static bool bound;

        private void OnEnable()
        {
            if (!bound)
            {
                // The Login result may happen before Start() is called.
                FbService.instance.LoginSuccessEvent -= SaveFacebookId;
                FbService.instance.LoginSuccessEvent += SaveFacebookId;
            }
        }

        private static void SaveFacebookId()
        {
            SmurfsSaveService saveService = SmurfsSaveService.Instance;

            if (saveService == null || saveService.playerData == null)
            {
                LogIt.Error("SaveFacebookIdOnLogin", "null SaveService or playerData");
                return;
            }

            String fbUserId = FbService.instance.UserID;
            if (String.IsNullOrEmpty(fbUserId))
            {
                LogIt.Error("SaveFacebookIdOnLogin", "null or empty id");
                return;
            }
        }

        private static void HandleFacebookIdAssignResult(bool syncSuccessful, bool playerIdChanged)
        {
            LogIt.Garth("SaveFacebookIdOnLogin", "Reload if a different profile. Need to check other place that is reloading collection scene.");
        }
    }
}
