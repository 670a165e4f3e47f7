/*
 * Fetches conversion formulas from the server, keeps them in conversionsDict keyed by formula Id,
 * and reports each result through events; it also applies a cached formula to the current user
 * profile's entitlements. Every public call first checks ModuleHelpers.IsThisModuleActive and does
 * nothing when that fails. CollectionCore subscribes its SetReady to OnGetAllFormulas and reads
 * conversionsDict in GetFormulaByName, so the bulk load is the step that finishes that module's
 * startup.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Collections;
using UnityEngine;

public class ConversionsHandler : MonoBehaviour
{
    /// <summary>
    /// Filled only from server responses and never cleared here, so formulas missing from a later
    /// GetAll response stay cached.
    /// </summary>
    public Dictionary<string, ConversionFormula> conversionsDict = new Dictionary<string, ConversionFormula>();

    /// <summary>
    /// Event called when get all formulas.
    /// </summary>
    public event Action OnGetAllFormulas;

    /// <summary>
    /// Event called when get formula by id.
    /// </summary>
    public event Action<ConversionFormula> OnGetFormulaById;

    /// <summary>
    /// Event called when apply conversion.
    /// </summary>
    public event Action<ConversionResult> OnApplyConversion;

    /// <summary>
    /// Event called when apply conversion failed
    /// </summary>
    public event Action<FENRERENError> OnApplyConversionFailed;

    /// <summary>
    /// Gets all conversion formulas.
    /// Callback:
    /// private void GetAllFormulasCallback(List<ConversionFormula> formulas, string error)
    /// </summary>
    public void GetAllConversionFormulas()
    {
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true)
        {
            ConversionFormula.GetAll((List<ConversionFormula> formulas, FENRERENError error) =>
            {
                if (error == null)
                {
                    List<ConversionFormula> allFormulas = new List<ConversionFormula>();

                    // A null list with no error still raises OnGetAllFormulas below, leaving the
                    // cache as it was.
                    if (formulas != null)
                    {
                        allFormulas = formulas;

                        //Store in the conversion dictionary
                        foreach (var item in allFormulas)
                        {
                            // Keyed by Id, so a repeated Id keeps the last formula in the list.
                            conversionsDict[item.Id] = item;
                        }
                    }

                    if (OnGetAllFormulas != null)
                    {
                        OnGetAllFormulas();
                    }
                }
                else
                {
                    DLog.LogError(error);

                    // Raised on failure as well, so a listener waiting on this event, such as
                    // CollectionCore's SetReady, is still released after a server error.
                    if (OnGetAllFormulas != null)
                    {
                        OnGetAllFormulas();
                    }
                }

            });
        }
    }

    /// <summary>
    /// Gets the formula by identifier.
    /// Callback:
    /// private void GetFormulaByIdCallback(ConversionFormula formula, string error)
    /// </summary>
    /// <param name="formulaId">Formula identifier.</param>
    public void LoadConversionFormulaById(string formulaId)
    {
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true)
        {
            //Check whether it's already exsited in the cache
            if (conversionsDict.ContainsKey(formulaId))
            {
                // A cache hit answers synchronously, before this method returns; with no
                // subscriber the hit is simply dropped.
                if (OnGetFormulaById != null)
                {
                    ConversionFormula mFormula = conversionsDict[formulaId];
                    OnGetFormulaById(mFormula);
                }
            }
            else
            {
                // A miss goes to the server, and the event fires later from the callback.
                GetConversionFormulaById(formulaId);
            }
        }
    }

    void GetConversionFormulaById(string formulaId)
    {
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true)
        {
            ConversionFormula.GetById(formulaId, (ConversionFormula formula, FENRERENError error) =>
            {
                if (error == null)
                {
                    // A null formula without an error caches nothing and raises no event.
                    if (formula != null)
                    {
                        conversionsDict[formula.Id] = formula;

                        if (OnGetFormulaById != null)
                        {
                            OnGetFormulaById(formula);
                        }
                    }
                    
                }
                else
                {
                    DLog.LogError(error);
                }
            });
        }
    }
		
    /// <summary>
    /// Formulas the apply conversion.
    /// </summary>
    /// <param name="formulaId">Formula identifier.</param>
    public void ApplyConversion(string formulaId)
    {
        // Only formulas already in the cache can be applied; an unknown Id returns without any
        // event or log.
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true && conversionsDict.ContainsKey(formulaId))
        {
            ConversionFormula formula = conversionsDict[formulaId];

            UserCore.Instance.mUser.Profiles.Current.Entitlements.ApplyConversion(formulaId, (ConversionResult conversion, FENRERENError error) =>
            {
                if (error == null)
                {
                    // A null result without an error raises neither event.
                    if (conversion != null)
                    {
                        if (OnApplyConversion != null)
                        {
                            OnApplyConversion(conversion);
                        }
                    }
                }
                else
                {
                    DLog.LogError(error);

                    // Failure is logged and then passed on with the error object; success and
                    // failure go to separate events.
                    if (OnApplyConversionFailed != null)
                    {
                        OnApplyConversionFailed(error);
                    }
                }
            });
        }
    }

}
