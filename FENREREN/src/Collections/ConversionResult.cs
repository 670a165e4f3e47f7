using System;
using System.Collections.Generic;
using System.Text;
using FENREREN.Core;
using FENREREN.Core.Utils;
using FENREREN.Core.GroupMonitorService;

namespace FENREREN.Collections
{
    /// <summary>
    /// Represents the result of a conversion. The formula id corresponds to the <see cref="Formula.Id"/> that was
    /// just converted. Other information includes the transaction id that was created for this conversion along with the
    /// entitlements that were added/consumed/updated.
    /// </summary>
    public class ConversionResult : FENRERENModel
    {
        internal ConversionResult(Dictionary<string, object> resource) : base(resource) { }
        internal string ProfileId { get; private set; }
        internal string Platform { get; private set; }
        internal string IpAddress { get; private set; }
        public string FormulaId { get; private set; }
        private int CurrencyRuleIndex { get; set; }
        public string TransactionId { get; private set; }
        public List<Entitlement> Added { get; private set; }
        public List<Entitlement> Consumed { get; private set; }
        public List<Entitlement> Updated { get; private set; }
        public List<InquiryReceipt> Currencies { get; private set; }

        /// <summary>
        /// "formulaId" is required, and a missing key throws. Every other section is optional and
        /// is read only when its key is present.
        /// </summary>
        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);
            this.FormulaId = (string)resource["formulaId"];
            if (resource.ContainsKey("outcome"))
            {
                // The "outcome" and "entitlements" values are cast with as but used without a null
                // check, so they must be dictionaries whenever the key is present.
                Dictionary<string, object> outcome = resource["outcome"] as Dictionary<string, object>;
                if (outcome.ContainsKey("entitlements"))
                {
                    Dictionary<string, object> entitlements = outcome["entitlements"] as Dictionary<string, object>;
                    // added
                    this.Added = new List<Entitlement>();
                    if (entitlements.ContainsKey("added"))
                    {
                        List<object> entitlementList = entitlements["added"] as List<object>;
                        foreach (Dictionary<string, object> entitlementDict in entitlementList)
                        {
                            // ProfileId is still unset when the base constructor calls Initialize,
                            // since Create assigns it only after construction; entitlements built
                            // here get whatever ProfileId holds at this point.
                            this.Added.Add(Entitlement.Create(this.ProfileId, entitlementDict));
                        }
                    }

                    // consumed
                    this.Consumed = new List<Entitlement>();
                    if (entitlements.ContainsKey("consumed"))
                    {
                        List<object> entitlementList = entitlements["consumed"] as List<object>;
                        foreach (Dictionary<string, object> entitlementDict in entitlementList)
                        {
                            this.Consumed.Add(Entitlement.Create (this.ProfileId, entitlementDict));
                        }
                    }

                    // updated
                    this.Updated = new List<Entitlement>();
                    if (entitlements.ContainsKey("updated"))
                    {
                        List<object> entitlementList = entitlements["updated"] as List<object>;
                        foreach (Dictionary<string, object> entitlementDict in entitlementList)
                        {
                            this.Updated.Add(Entitlement.Create (this.ProfileId, entitlementDict));
                        }
                    }
                }

                if (outcome.ContainsKey("currencies"))
                {
                    // currencies - added/consumed
                    Currencies = new List<InquiryReceipt>();
                    List<object> currencyList = outcome["currencies"] as List<object>;
                    foreach (object currency in currencyList)
                    {
                        Currencies.Add(new InquiryReceipt (currency as Dictionary<string, object>));
                    }
                }
            }

            if (resource.ContainsKey("platform"))
            {
                this.Platform = (string) resource["platform"];
            }

            if (resource.ContainsKey("ipAddress"))
            {
                this.IpAddress = (string) resource["ipAddress"];
            }

            if (resource.ContainsKey("transactionId"))
            {
                this.TransactionId = (string) resource["transactionId"];
            }

            if (resource.ContainsKey("ruleIndex"))
            {
                // An unboxing cast needs the stored value to be exactly an int; a long or double
                // from a parser throws InvalidCastException.
                this.CurrencyRuleIndex = (int) resource["ruleIndex"];
            }
        }

        /// <summary>
        /// Builds a client-side result for a conversion request: it records the current platform
        /// and device IP, and gets a fresh transaction id.
        /// </summary>
        internal static ConversionResult Create(string profileId, int currencyRuleIndex, string formulaId)
        {
            Dictionary<string, object> theDictionary = new Dictionary<string, object>();
            theDictionary["formulaId"] = formulaId;
            theDictionary["platform"] = Util.GetPlatform();
            theDictionary["ipAddress"] = FENRERENMain.Settings.DeviceProfile.IpAddress;
            theDictionary["ruleIndex"] = currencyRuleIndex;
            ConversionResult result = new ConversionResult(theDictionary);
            result.ProfileId = profileId;
            // The id is made after construction, so Initialize never sees it; it is then written
            // back into the dictionary so the stored resource carries it as well.
            result.TransactionId = Guid.NewGuid().ToString(); // generate a new id
            theDictionary["transactionId"] = result.TransactionId;
            return result;
        }

        public override string ToString()
        {
            StringBuilder theStringBuilder = new StringBuilder();
            theStringBuilder.AppendLine("CONVERSION INFO:");
            theStringBuilder.AppendLine(base.ToString() + ",");
            theStringBuilder.AppendFormat("FormulaId={0},\n", this.FormulaId);
            theStringBuilder.AppendFormat("TransactionId={0},\n", this.TransactionId);
            theStringBuilder.AppendFormat("Added={0},\n", Util.Print(this.Added));
            theStringBuilder.AppendFormat("Consumed={0},\n", Util.Print(this.Consumed));
            theStringBuilder.AppendFormat("Updated={0},\n", Util.Print(this.Updated));
            theStringBuilder.AppendFormat("Currencies={0}", Util.Print(this.Currencies));
            return theStringBuilder.ToString();
        }
    }

    /// <summary>
    /// When in-game items are consumed, entitlements are consumed.  Failure to provide any entitlements that are required by the formula will
    /// result in an error if you make an attempt to convert these entitlements into in-game items.  In the case of formulas that can consume more
    /// than one entitlement (i.e. a list of entitlements) at a time, failure to supply enough entitlements to satisfy the requirement will result
    /// in an error.
    /// </summary>
    /// <example>
    /// Player has 1 consumable that he/she wants to exchange for X amount of in-game currency.  In this case, there should only be one entitlement ID in the options dict.  However, there may be instances
    /// in which the user has more than 1 consumable of the same type and would prefer to exchange a specific set of entitlements to a formula using unit count.
    /// </example>
    public class ConversionOptions
    {
        /// <summary>
        /// Ingredients maps each ingredient id to a list of entitlement ids. It is declared as
        /// object values, so readers have to cast back to List&lt;string&gt;.
        /// </summary>
        public ConversionOptions ()
        {
            this.Ingredients = new Dictionary<string, object> ();
        }

        internal Dictionary<string, object> Ingredients { get; private set; }

        public void SetEntitlements (string ingredientId, List<string> entitlementIds)
        {
            if (ingredientId == null)
            {
                throw new ArgumentNullException ("ingredientId");
            }

            // An empty list is rejected, because a formula ingredient needs at least one
            // entitlement to satisfy it.
            if (entitlementIds == null || entitlementIds.Count == 0)
            {
                throw new ArgumentException ("At least one entitlementId must be specified");
            }

            // The list is copied, so later changes to the caller's list do not alter these
            // options.
            this.Ingredients [ingredientId] = new List<string> (entitlementIds);
        }

        public void AddEntitlement (string ingredientId, string entitlementId)
        {
            if (ingredientId == null)
            {
                throw new ArgumentNullException ("ingredientId");
            }

            if (entitlementId == null)
            {
                throw new ArgumentNullException ("entitlementId");
            }

            // The first entitlement added for an ingredient creates its list, and later ones
            // append to it. Duplicate ids are not filtered.
            if (!this.Ingredients.ContainsKey (ingredientId))
            {
                this.Ingredients [ingredientId] = new List<string> ();
            }

            (this.Ingredients [ingredientId] as List<string>).Add (entitlementId);
        }

        public bool RemoveEntitlement (string ingredientId, string entitlementId)
        {
            if (ingredientId == null)
            {
                throw new ArgumentNullException ("ingredientId");
            }

            if (entitlementId == null)
            {
                throw new ArgumentNullException ("entitlementId");
            }

            if (this.Ingredients.ContainsKey (ingredientId))
            {
                List<string> entitlementIds = this.Ingredients [ingredientId] as List<string>;
                // Only the first matching id is removed. An ingredient whose list becomes empty
                // stays in the dictionary.
                return entitlementIds.Remove (entitlementId);
            }

            // An unknown ingredient returns false, as an id that is not present would.
            return false;
        }
    }
}
