// Replaces Cloud.Public.BusinessLogic.RabbitMQ: publishes messages to RabbitMQ through RabbitMQ.Client.
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using RabbitMQ.Client;

namespace Cloud.Public.BusinessLogic.RabbitMQ
{
    /// <summary>The message types; each is the name of its queue.</summary>
    public enum EnumProducterType
    {
        Styles,
        Upd_StyleSeat,
        上下架更新款式条码,
        andStockShareRelationDepotStock,
        BASE_CHANNEL,
        BASE_ECSET_CANCEL,
        Employe,
        EcSynNextStyle,
        SynNextVipFromDepot,
        sysncDepotEc,
        sysncEcStock,
        sysncStyleEc
    }

    public static class ProducterHelper
    {
        /// <summary>
        /// Publishes {key, ids, params} to the queue named after the type, on the server of the "RabbitMQ"
        /// setting: the key, or the field of each row of the list.
        /// </summary>
        public static void SendRabbitMQ(CloudParamEntity p, EnumProducterType type, string key, DbArray list = null, string field = "id")
        {
            string queue = type.ToString();
            string message = JsonHelper.ModelToJson(new
            {
                key,
                ids = list?.Select(row => row.GetString(field)).ToList(),
                @params = p
            });
            ConnectionFactory factory = new ConnectionFactory { Uri = new System.Uri(ConfigHelper.GetValue("RabbitMQ")) };
            using (IConnection connection = factory.CreateConnectionAsync().GetAwaiter().GetResult())
            using (IChannel channel = connection.CreateChannelAsync().GetAwaiter().GetResult())
            {
                channel.QueueDeclareAsync(queue, true, false, false).GetAwaiter().GetResult();
                channel.BasicPublishAsync("", queue, Encoding.UTF8.GetBytes(message)).AsTask().GetAwaiter().GetResult();
            }
        }
    }
}
