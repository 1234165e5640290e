// Stand-in of the game's server: one area of the game (Areas/<Area>.cs), answering the commands
// that are its own from its data files (State.Data, user.<area>.json, static.<area>.json) and from
// what the client sent before, which it keeps in the state. It computes no game rules.
using System.Text.Json.Nodes;

namespace GameServer
{
    public interface IArea
    {
        /// <summary>
        /// A plain command's answer, or null when the method is not this area's. Runs under the
        /// state's lock.
        /// </summary>
        JsonNode Answer(string method, JsonNode request, State state);

        /// <summary>
        /// A user-edit command (a RequestDto: the command's own fields under "o", beside r, t, j
        /// and what the client sends with each request): keeps what it sends in the state's game
        /// data and gives the command's own result (the reply's "o"; the areas' results of one
        /// request are merged), or null when there is none or the method is not this area's. Each
        /// area sees each request. Runs under the state's lock.
        /// </summary>
        JsonNode Edit(string method, JsonObject request, State state);
    }
}
