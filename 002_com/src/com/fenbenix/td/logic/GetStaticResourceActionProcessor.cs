/*
 * Returns the text of the asset under TEXT_RESOURCE_PATH named by the action's parameter, or an
 * empty string.
 */
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    public class GetStaticResourceActionProcessor : IActionProcessor
    {        
        public const string TEXT_RESOURCE_PATH = "TextResources/XML/";

        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            string resultString = string.Empty;

            if (paramAction != null)
            {
                try
                {
                    // A missing asset makes r null, so r.text throws and the empty catch leaves
                    // the result empty. An asset that is not a TextAsset fails the cast and ends
                    // the same way.
                    var r = (UnityEngine.TextAsset)UnityEngine.Resources.Load(TEXT_RESOURCE_PATH + paramAction.Param);

                    resultString = r.text;
                }
                catch {}
            }
            else
            {

            }

            return resultString;
        }
    }
}
