/*
 * Posts chat messages to an incoming webhook. Activating the component builds a Communicator from
 * WebHook and UserName, and deactivating it disposes that Communicator. Sends made while the
 * component is inactive return without doing anything. Each send wraps the channel, username, text
 * and attachments in a Payload, serializes it to JSON and POSTs it to the webhook address.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Game.Online
{
    [Component("Online/Mattermost Client", false)]
    public class MattermostClientComponent : Component, IFastAccess
    {
        public class Communicator : IDisposable
        {
            private string webHook;
            private string userName;
            private HttpClient client = null;

            public Communicator(string webHook, string defaultUserName)
            {
                this.webHook = webHook;
                this.userName = defaultUserName;

                client = new HttpClient();
                // This sets the process-wide protocol list, so it affects every connection that
                // uses ServicePointManager, not only this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            public void Dispose()
            {
                client?.Dispose();
                client = null;
            }

            /// <summary>
            /// An empty channel string is sent, so the message goes wherever the webhook is set to
            /// post.
            /// </summary>
            public async Task SendMessage(string text, params Attachment[] attachments) => await SendMessage(userName, text, "", attachments);

            public async Task SendMessage(string text) => await SendMessage(userName, text, "", null);

            public async Task SendMessageToChannel(string text, string channel, params Attachment[] attachments) => await SendMessage(userName, text, channel, attachments);

            public async Task SendMessage(string username, string text, string channel, params Attachment[] attachments)
            {
                // After Dispose the client is null, so later sends return quietly instead of
                // throwing.
                if (client == null)
                    return;

                Payload payload = new Payload()
                {
                    Channel = channel,
                    Username = username,
                    Text = text,
                    Attachments = new List<Attachment>()
                };

                if (attachments != null)
                {
                    payload.Attachments.AddRange(attachments);
                }

                string payloadJson = JsonConvert.SerializeObject(payload);

                var content = new StringContent(payloadJson, Encoding.UTF8, "application/json");


                // PostAsync does not throw for a non-success status code. Network failures surface
                // as exceptions on the awaited task.
                var response = await client.PostAsync(webHook, content);
            }
        }


        [FastAccess]
        private Communicator client = null;

        public string WebHook { get; set; } = "https://chat.example/hooks/YOUR_WEBHOOK_ID";

        public string UserName { get; set; } = "NotifierBot";

        public override void OnActivate()
        {
                // WebHook and UserName are read only here. Changing them later takes effect at the
                // next activation.
                client = new Communicator(WebHook, UserName);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            client?.Dispose();
            client = null;
        }

        public async Task SendMessage(string text, params Attachment[] attachments)
        {
            if (client == null)
                return;

            // The current UserName is passed, so a name changed after activation is used, not the
            // one captured by the Communicator.
            await client.SendMessage(UserName, text, "", attachments);
        }

        public async Task SendMessage(string username, string text, params Attachment[] attachments)
        {

            if (client == null)
                return;

            await client.SendMessage(username, text, "", attachments);
        }
    }
}
