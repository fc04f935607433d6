using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.DataCapture
{
    /// <summary>
    /// A message of the executor page in IE: {"target", "data"}. "configure" data goes on to the
    /// configure page (the rules the page found); anything else is for the engine and ends the run.
    /// </summary>
    class ResolveUpMessage
    {
        public void ResolveMessage(string strText)
        {
            JObject jsonText = JObject.Parse(strText);
            TransferExecutorMessage transfer = new TransferExecutorMessage();
            if ((string)jsonText["target"] == "configure")
            {
                PublicConfig.gbRulesGet = true;
                transfer.FromExecutorToConfigureMessage(jsonText["data"].ToString());
            }
            else
            {
                transfer.FromExecutorToEngineMessage(jsonText);
            }
        }
    }

    /// <summary>
    /// A message of the configure page in the form: {"target", "data"}. "executor" data goes on to the
    /// executor page; anything else is the page's result for the engine (saved rules, or a failure).
    /// </summary>
    class ResolveDownMessage
    {
        public void ResolveMessage(string strText)
        {
            JObject jsonText = JObject.Parse(strText);
            if ((string)jsonText["target"] == "executor")
            {
                new TransferEngineMessage().FromConfigureToExecutorMessage(jsonText["data"].ToString());
            }
            else
            {
                new TransferExecutorMessage().FromExecutorToEngineMessage(jsonText);
            }
        }
    }
}
