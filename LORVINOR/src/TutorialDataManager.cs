/*
 * Keeps tutorial definitions across scenes. LoadTutorialData turns each entry of "tutorialList"
 * into a Tutorial_Parent. That parses its "tutorial" list into Tutorial_Child objects, and each
 * child splits its requirement text into key-value pairs. Lookups by index or parent object name
 * return the first match, or null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;

[Prefab("TutorialDataManager")]
public class TutorialDataManager : Singleton<TutorialDataManager>
{
    public List<Tutorial_Parent> tutorialData = new List<Tutorial_Parent>();

    private void Awake() {
        if(GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject,"TutorialDataManager"))
        {
            return;
        }

        DontDestroyOnLoad(gameObject);
        DLog.Log("Tutorial Data Manager On", DLogColor.YELLOW);
    }
    
    public void LoadTutorialData(Dictionary<string, object> dict)
    {
        // A missing "tutorialList" adds nothing. Each call appends, so after a repeat load the
        // lookups still return the earlier entries first.
        if (dict.ContainsKey("tutorialList"))
        {
            List<object> tutorialList = dict["tutorialList"] as List<object>;

            for (int i = 0; i < tutorialList.Count; i++)
            {
                // An element that is not a dictionary becomes null here, and the constructor then
                // throws.
                Dictionary<string,object> tutorialDict = tutorialList[i] as Dictionary<string, object>;
                Tutorial_Parent generatedTutorialParent = new Tutorial_Parent(tutorialDict);
                tutorialData.Add(generatedTutorialParent);
            }
        }
    }

    public Tutorial_Parent GetTutorialParent(int index)
    {
        foreach (Tutorial_Parent tutorialParent in tutorialData) {
            if (tutorialParent.index == index) {
				return tutorialParent;
            }
        }
        return null;
    }

    public Tutorial_Parent GetTutorialParent(string parentObjectName)
    {
        foreach (Tutorial_Parent tutorialParent in tutorialData) {
            if (tutorialParent.parentObject.Equals(parentObjectName)) {
                return tutorialParent;
            }
        }
        return null;
    }
}

#region TUTORIAL DATA STRUCTURE

public class Tutorial_Child
{
    public string name;
    public int index;
    public string prefabName;
    /// <summary>
    /// Requirement keys map to their values as raw strings.
    /// </summary>
    public Dictionary<string,string> requirements = new Dictionary<string, string>();

    public Tutorial_Child(Dictionary<string,object> child)
    {
        name = (string)child["name"];
        // Numbers arrive as strings, and Int32.Parse throws on text that is not a number.
        index =  Int32.Parse((string)child["index"]);
        prefabName = (string)child["prefabName"];
        
        string requirementLine = (string)child["requirements"];
        // Example: "level-3,,coins-50" gives level to 3 and coins to 50, and the empty piece is
        // skipped. An entry without '-' throws IndexOutOfRangeException. "a-b-c" keeps only a to
        // b, and a repeated key keeps its last value.
        string[] reqSplit = requirementLine.Split(new char[] { ',' });

        // An empty requirement string leaves the dictionary empty.
        if (!string.IsNullOrEmpty(requirementLine))
        {
            foreach (string requirement in reqSplit)
            {
                if (!string.IsNullOrEmpty(requirement))
                {
                    string[] subSplit = requirement.Split(new char[] { '-' });
                    requirements[subSplit[0]] = subSplit[1];
                }
            }
        }
    }
}

public class Tutorial_Parent
{
    public string name;
    public int index;
    public string parentObject;
    public List<Tutorial_Child> tutorialChildren = new List<Tutorial_Child>();

    public Tutorial_Parent(Dictionary<string,object> tutorialDict)
    {
        name = (string)tutorialDict["name"];
        index = Int32.Parse((string)tutorialDict["index"]);
        parentObject = (string)tutorialDict["parentObject"];

        // The "tutorial" entry must be a list; if it is missing or another type, this throws.
        List<object> tutorialChildList = tutorialDict["tutorial"] as List<object>;
        for (int i = 0; i < tutorialChildList.Count; i++)
        {
            Dictionary<string,object> child = tutorialChildList[i] as Dictionary<string, object>;
            Tutorial_Child generatedTutorialChild = new Tutorial_Child(child);
            tutorialChildren.Add(generatedTutorialChild);
        }
    }
}

#endregion
