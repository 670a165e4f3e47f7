/*
 * Builds a skill from a parsed dictionary holding requirements, stat names and one boost amount.
 * It then adds that boost to each named stat of every living pet whose fields meet all the
 * requirements. Requirement keys name Pet fields that are read through reflection. "=" and "!="
 * compare them as strings, and the ordering comparators compare them as floats.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetSkill
{
    private List<SkillRequirement> reqs;
    private List<object> statNames;
    private float statBoost;

    /// <summary>
    /// A null dictionary leaves no requirements and no stats, so activating the skill changes
    /// nothing.
    /// </summary>
    public PetSkill( Dictionary<string, object> skill)
    {
        reqs = new List<SkillRequirement>();
        statNames = new List<object>();
        statBoost = 0;
        ParseSkill(skill);
    }

    private void ParseSkill(Dictionary<string, object> skillDict)
    {
        if (skillDict != null)
        {
            // The keys "reqs", "stats" and "statBoost" must all be present, because the dictionary
            // indexer throws on a missing key.
            ParseReqs(skillDict["reqs"] as List<object>);
            statNames = skillDict["stats"] as List<object>;
            statBoost = float.Parse(skillDict["statBoost"].ToString());
        }
    }

    private void ParseReqs(List<object> reqList)
    {
        // Each entry must be a Dictionary<string, object>, or the foreach cast throws.
        foreach (Dictionary<string, object> dict in reqList)
        {
            SkillRequirement sk = new SkillRequirement();
            sk.reqKey = dict["key"].ToString();
            sk.comparator = dict["comparator"].ToString();
            sk.reqValue = dict["value"].ToString();

            reqs.Add(sk);
        }
    }

    public void ActivatePetSkill(BattlePet[] pets)
    {
        for (int i = 0; i < pets.Length; i++)
        {
            if (!pets[i].IsDead() && PetMeetsReqs( pets[i].PetInfo))
            {
                ApplySkillToPet(pets[i]);
            }
        }
    }

    /// <summary>
    /// Every requirement must pass and an empty list passes any pet; a comparator outside the six
    /// handled ones matches no branch and does not reject.
    /// </summary>
    private bool PetMeetsReqs( Pet pet)
    {
        foreach( SkillRequirement req in reqs)
        {
            // reqKey must name a public field of Pet, or GetField returns null and this throws;
            // because ToString is used, "=" compares text, not numbers.
            string value = typeof(Pet).GetField(req.reqKey).GetValue(pet).ToString();

            if(req.comparator == "=")
            {
                if( value != req.reqValue)
                    return false;
            }
            else if(req.comparator == "!=")
            {
                if( value == req.reqValue)
                    return false;
            }
            else if(req.comparator == "<")
            {
                // For example, a field of 4 with "<" and "5" passes, while 5 fails.
                float checkValue = float.Parse(value);
                float valueCompare = float.Parse(req.reqValue);

                if( checkValue >= valueCompare)
                    return false;

            }else if(req.comparator == "<=")
            {
                float checkValue = float.Parse(value);
                float valueCompare = float.Parse(req.reqValue);
                
                if( checkValue > valueCompare)
                    return false;
                
            }else if(req.comparator == ">")
            {
                float checkValue = float.Parse(value);
                float valueCompare = float.Parse(req.reqValue);
                
                if( checkValue <= valueCompare)
                    return false;

            }else if(req.comparator == ">=")
            {
                float checkValue = float.Parse(value);
                float valueCompare = float.Parse(req.reqValue);
                
                if( checkValue < valueCompare)
                    return false;
            }
        }
        return true;
    }

    private void ApplySkillToPet(BattlePet pet)
    {
        // Each element of statNames must be a string, or the foreach cast throws.
        foreach(string name in statNames)
        {
            pet.AddPetBoost( name, statBoost);
        }
    }
}
