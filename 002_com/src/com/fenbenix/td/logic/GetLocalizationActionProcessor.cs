/*
 * Loads the locale text asset named by the action's parameter and returns its key-value pairs as
 * LocalizationSL items. A load exception is swallowed. A missing asset, a failed load or an action
 * that is not a ParamAction all return the LocalizationSL as constructed, with data not set.
 */
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.resource;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public class GetLocalizationActionProcessor : IActionProcessor
    {
        public const string LOCALE_RESOURCE_PATH = "TextResources/Locale/";

        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            LocalizationSL loc = new LocalizationSL();

            if (paramAction != null)
            {
                TextAsset asset = null;

                try
                {
                    asset = (TextAsset)Resources.Load(LOCALE_RESOURCE_PATH + paramAction.Param);

                }
                catch { }

                if (asset != null)
                {
                    // ByteReader parses the asset into a dictionary, and each entry becomes one
                    // item holding its key and translation.
                    ByteReader byteReader = new ByteReader(asset);
                    loc.data = byteReader.ReadDictionary()
                        .Select(kv => new LocalizationItemSL(){key = kv.Key, translation = kv.Value}).ToArray();
                }

            }
            else
            {

            }

            return loc;

        }
    }
}
