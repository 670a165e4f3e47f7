using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The mail scene (the map's MailButton loads it): MailSceneController with its inbox and friends tabs over one
    /// list (MailScrollPanelScript) and a home button. Each list cell carries both item scripts, with a ClaimButton
    /// among the mail parts and a SendButton among the friend parts; the code finds the MailboxController by name.
    /// </summary>
    public static class Mail
    {
        public static void Build()
        {
            Prefabs.Register("MailCell", cell =>
            {
                FriendItemScript friend = cell.AddComponent<FriendItemScript>();
                MailItemScript mail = cell.AddComponent<MailItemScript>();
                friend.mailRelatedObjects.name = "ClaimButton";
                Button(friend.mailRelatedObjects, "Claim", cell);
                friend.sendButton.name = "SendButton";
                Button(friend.sendButton, "SendHealthPack", cell).AddComponent<SendButtonBehavior>();
                friend.sendButton.transform.parent = mail.friendRelatedObjects.transform;
            });
            MailScrollPanelScript list = Scenes.Create("MailScrollPanel", typeof(MailScrollPanelScript)).GetComponent<MailScrollPanelScript>();
            list.cellPrefab = (GameObject)Resources.Load("MailCell");
            list.cellStep = new Vector3(0, -120, 0);
            MailboxController box = new GameObject("MailboxController").AddComponent<MailboxController>();
            box.mMailScrollPanelScript = list;
            FriendsController friends = new GameObject("FriendsController").AddComponent<FriendsController>();
            friends.mMailScrollPanelScript = list;
            MailSceneController scene = Scenes.Create("MailSceneController", typeof(MailSceneController)).GetComponent<MailSceneController>();
            Object.Destroy(scene.mMailBoxController.gameObject);
            Object.Destroy(scene.mFriendsController.gameObject);
            scene.mMailBoxController = box;
            scene.mFriendsController = friends;
            Button(Scenes.Create("InboxButton"), "InboxButtonPressed", scene.gameObject);
            Button(Scenes.Create("FriendsButton"), "FriendsButtonPressed", scene.gameObject);
            LoadButton(Scenes.Create("HomeButton"), "MainScene");
        }

        /// <summary>An NGUI button that sends function to target when tapped.</summary>
        public static GameObject Button(GameObject button, string function, GameObject target)
        {
            ButtonFunctionCallOption option = button.AddComponent<ButtonFunctionCallOption>();
            option.functionName = function;
            option.functionCallTargetObj = target;
            button.AddComponent<ButtonAnimationAndFunctionCallHandler>();
            return button;
        }

        /// <summary>A button that loads scene through the SceneTransitionController (which it finds by tag).</summary>
        public static GameObject LoadButton(GameObject button, string scene)
        {
            Button(button, "LoadLevel", null);
            ButtonFunctionCallOption option = button.GetComponent<ButtonFunctionCallOption>();
            option.shouldLoadingOtherScene = true;
            option.nextSceneName = scene;
            option.fadeOutTime = option.fadeInTime = 0.1f;
            SceneTransitionController.Instance.Load();
            return button;
        }
    }
}
