// Stand-in for what a Kayako support desk's staff publish: the ticket categories a user opens
// tickets in and the knowledgebase, read from Kayako/desk.json beside the program (none when the
// file is missing). Each read gives new objects, as each reply of the desk does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets.Extension;

namespace KayakoRestApi
{
    internal class Desk
    {
        public List<TicketCategory> TicketCategories = new List<TicketCategory>();
        public List<KnowledgebaseCategory> KnowledgebaseCategories = new List<KnowledgebaseCategory>();
        public List<KnowledgebaseArticle> KnowledgebaseArticles = new List<KnowledgebaseArticle>();

        public static Desk Read()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Kayako", "desk.json");
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Desk>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true })
                : new Desk();
        }
    }
}
