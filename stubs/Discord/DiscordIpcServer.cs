// Stand-in for the Discord client's local IPC server: serves the pipe discord-ipc-0 with frames of
// op (int32), length (int32) and JSON. It answers the handshake (op 0) with a READY frame (op 1),
// prints each SET_ACTIVITY it gets on one line and answers it with the activity and its nonce,
// and keeps serving when a client leaves and comes back.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json.Nodes;

public static class DiscordIpcServer
{
    public static void Main(string[] args)
    {
        string pipe = args.Length > 0 ? args[0] : "discord-ipc-0";
        Console.WriteLine("serving " + pipe);
        while (true)
        {
            using var server = new NamedPipeServerStream(pipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
            server.WaitForConnection();
            try { Serve(new BinaryReader(server), new BinaryWriter(server)); }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
            Console.WriteLine("client left");
        }
    }

    private static void Write(BinaryWriter writer, int op, string json)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(json);
        writer.Write(op);
        writer.Write(bytes.Length);
        writer.Write(bytes);
        writer.Flush();
    }

    private static void Serve(BinaryReader reader, BinaryWriter writer)
    {
        while (true)
        {
            int op = reader.ReadInt32();
            JsonNode frame = JsonNode.Parse(Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));
            if (op == 0)
            {
                Console.WriteLine("handshake from client " + frame?["client_id"]);
                Write(writer, 1, "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\",\"data\":{\"v\":1,\"user\":{\"id\":\"0\",\"username\":\"stand-in\"}}}");
            }
            else if (op == 2) return;
            else if (op == 1 && (string)frame?["cmd"] == "SET_ACTIVITY")
            {
                JsonNode activity = frame["args"]?["activity"];
                if (activity == null) Console.WriteLine("cleared");
                else
                {
                    JsonArray size = activity["party"]?["size"]?.AsArray();
                    string party = size == null ? "none" : $"{size[0]}/{size[1]}";
                    Console.WriteLine($"activity: state={activity["state"]} details={activity["details"]} party={party} start={activity["timestamps"]?["start"]}");
                }
                var reply = new JsonObject { ["cmd"] = "SET_ACTIVITY", ["data"] = activity?.DeepClone(), ["evt"] = null, ["nonce"] = frame["nonce"]?.DeepClone() };
                Write(writer, 1, reply.ToJsonString());
            }
        }
    }
}
