using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem.Primitives;
using System.Collections.Generic;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem
{
    /// <summary>
    /// Holds all tickets for call. 
    /// </summary>
    internal class TicketsManager      
    {
        private Dictionary<string, TypeTicket> _tickets = new Dictionary<string, TypeTicket>();

        public void SetTicket(TypeTicket ticket)
        {
            // Tickets are keyed by generic signature, so a new ticket for the same signature
            // replaces the old one.
            var signature = GenericInfo.GetSignature(ticket.Rawname);
            _tickets[signature] = ticket;
        }

        public void RemoveTicket(string signature)
        {
            _tickets.Remove(signature);
        }

        /// <summary>
        /// Returns valid callable for requested signature. This method also refresh invalid tickets.
        /// </summary>
        public ITypeDefinition GetDefinition(string signature)
        {
            TypeTicket ticket;
            if (!_tickets.TryGetValue(signature, out ticket))
                return null;

            // Refresh and return new ticket
            if (ticket.WasUsed)
                ticket.Refresh();
            return ticket.UseTicket();
        }
    }
}
