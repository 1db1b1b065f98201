/*
 * Immutable result of a distributor diagnostics run: a pass flag plus user-facing messages, which
 * GetAllMessagesAsString joins one per line.
 */
using System.Collections.Generic;
using System;

namespace Valdanix.DrareVan.Activation.NLM
{
    public class DiagnosticsResult
    {
        public bool AllVerificationsPassed { get; private set; }

        public IEnumerable<string> Messages { get; private set; }

        public DiagnosticsResult(bool allVerificationsPassed, IEnumerable<string> messages)
        {
            AllVerificationsPassed = allVerificationsPassed;
            Messages = messages;
        }

        public string GetAllMessagesAsString()
        {
            // An empty Messages sequence yields an empty string.
            return string.Join(Environment.NewLine, Messages);
        }
    }
}
