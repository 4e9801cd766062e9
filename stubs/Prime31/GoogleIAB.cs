// Stands in for Prime31's Google In-App Billing plug-in (the GoogleIAB binding that GoogleIABManager and
// GoogleIABEventListener sit on): the device's app store. Billing is not rebuilt: there is no store on this
// machine, so an inventory query and a purchase fail with "billing unavailable" and nothing is owned. Only a
// test's own call to AnswerPaid makes it answer as a store where the user pays: the inventory holds the skus
// asked for, a purchase succeeds with a receipt and the bought sku is owned from then on.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class GoogleIAB
    {
        public const string BillingUnavailable = "Billing service unavailable on device";

        private static bool s_paid;
        private static readonly List<string> s_owned = new List<string>();

        /// <summary>For a test only: the store answers as one where the user pays (true), or as none (false); either way nothing is owned yet.</summary>
        public static void AnswerPaid(bool paid)
        {
            s_paid = paid;
            s_owned.Clear();
        }

        /// <summary>Answers the skus the store sells of those asked for, with the skus the user owns.</summary>
        public static void queryInventory(string[] skus, Action<List<string>, List<string>> succeeded, Action<string> failed)
        {
            if (!s_paid)
            {
                failed(BillingUnavailable);
                return;
            }
            succeeded(new List<string>(s_owned), new List<string>(skus));
        }

        /// <summary>Answers the purchase of a sku with its receipt, or why it failed.</summary>
        public static void purchaseProduct(string sku, Action<string> succeeded, Action<string> failed)
        {
            if (!s_paid)
            {
                failed(BillingUnavailable);
                return;
            }
            s_owned.Add(sku);
            succeeded("{\"orderId\":\"" + Guid.NewGuid().ToString("N") + "\",\"productId\":\"" + sku + "\"}");
        }
    }
}
