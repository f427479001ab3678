using System;
using System.IO;
using System.Xml;
using Brivatec.Sdk;

namespace QuareTor.Sdk
{
    /// <summary>
    /// Records what the pipeline sends into an XML file: the session, each command, model load,
    /// content load and discovery request with its sequence, time and Base64 payload, and each
    /// shared model received. Times are relative to the time the recording started.
    /// </summary>
    public class CommandPipelineRecorder : ICommandPipelineFilter, IDisposable
    {
        private readonly XmlWriter _writer;
        private readonly long _startTime;

        public CommandPipelineRecorder(IClientGameEntryPoint game, FileStream file, long time)
        {
            _startTime = time;
            _writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true, CloseOutput = true });

            _writer.WriteStartDocument();
            _writer.WriteStartElement("CommandPipelineRecording");
            _writer.WriteAttributeString("Game", game.GetType().FullName);
            _writer.WriteAttributeString("Start", time.ToString());
            _writer.Flush();
        }

        public byte[] CreateSession(byte[] deviceToken)
        {
            _writer.WriteStartElement("CreateSession");
            _writer.WriteAttributeString("DeviceToken", deviceToken != null ? Convert.ToBase64String(deviceToken) : string.Empty);
            _writer.WriteEndElement();
            _writer.Flush();

            return deviceToken;
        }

        public void Setup(PipelineOptions options)
        {
            _writer.WriteStartElement("Setup");
            _writer.WriteAttributeString("GameCode", options.GameCode);
            _writer.WriteAttributeString("GameVersion", options.GameVersion);
            _writer.WriteAttributeString("ServerEndpoint", options.ServerEndpoint);
            _writer.WriteAttributeString("ServerPort", options.ServerPort.ToString());
            _writer.WriteEndElement();
            _writer.Flush();
        }

        public void FilterCommand(CommandBuilder builder)
        {
            Write("Command", builder, builder.CommandPayload);
        }

        public void FilterContentLoad(ContentLoadBuilder builder)
        {
            WriteStart("ContentLoad", builder);
            _writer.WriteAttributeString("LoadType", builder.LoadType.ToString());
            _writer.WriteAttributeString("TransactionId", builder.TransactionId.ToString());
            _writer.WriteAttributeString("Type", builder.Request.Type);
            _writer.WriteAttributeString("Path", builder.Request.Path);
            WriteEnd();
        }

        public void FilterModelLoad(ModelLoadBuilder builder)
        {
            WriteStart("ModelLoad", builder);
            _writer.WriteAttributeString("ModelId", builder.ModelId);
            WriteEnd();
        }

        public void FilterDiscovery(DiscoveryBuilder builder)
        {
            WriteStart("Discovery", builder);
            _writer.WriteAttributeString("TransactionId", builder.TransactionId.ToString());
            _writer.WriteAttributeString("Type", builder.TypeName);
            _writer.WriteAttributeString("Sink", builder.Sink.ToString());
            _writer.WriteAttributeString("Query", builder.QueryName);
            foreach (var parameter in builder.Parameters)
            {
                _writer.WriteElementString("Parameter", parameter);
            }
            WriteEnd();
        }

        public void FilterGetDiscoverable(GetDiscoverableBuilder builder)
        {
            WriteStart("GetDiscoverable", builder);
            _writer.WriteAttributeString("TransactionId", builder.TransactionId.ToString());
            _writer.WriteAttributeString("Type", builder.Request.Type);
            _writer.WriteAttributeString("Sink", builder.Sink.ToString());
            foreach (var id in builder.Ids)
            {
                _writer.WriteElementString("Id", id);
            }
            WriteEnd();
        }

        public void FilterIncomingSharedModel(ModelWrapper model)
        {
            _writer.WriteStartElement("SharedModel");
            _writer.WriteAttributeString("Id", model.Id.ToString());
            _writer.WriteString(Convert.ToBase64String(model.Payload));
            _writer.WriteEndElement();
            _writer.Flush();
        }

        /// <summary>
        /// Closes the document and the file.
        /// </summary>
        public void Dispose()
        {
            _writer.WriteEndElement();
            _writer.WriteEndDocument();
            _writer.Close();
        }

        private void Write(string name, CommandPipelineBuilderBase builder, byte[] payload)
        {
            WriteStart(name, builder);
            _writer.WriteString(Convert.ToBase64String(payload));
            WriteEnd();
        }

        private void WriteStart(string name, CommandPipelineBuilderBase builder)
        {
            _writer.WriteStartElement(name);
            _writer.WriteAttributeString("Sequence", builder.SequenceNumber.ToString());
            _writer.WriteAttributeString("Time", (builder.Time - _startTime).ToString());
        }

        private void WriteEnd()
        {
            _writer.WriteEndElement();
            _writer.Flush();
        }
    }
}
