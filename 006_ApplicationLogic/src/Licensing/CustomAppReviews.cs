/*
 * Holds a process-wide, thread-safe set of reviews in one static dictionary keyed by SignatureHash
 * with ordinal, case-sensitive comparison; Mark adds or replaces, Unmark removes, and the other
 * members only read.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// The reviewed custom application signatures, keyed by their signature hash.
    /// </summary>
    public static class CustomAppReviews
    {
        private static readonly ConcurrentDictionary<string, CustomAppReview> Reviews = new ConcurrentDictionary<string, CustomAppReview>(System.StringComparer.Ordinal);

        public static bool IsReviewed(string signatureDataHash)
        {
            // A null or empty hash is answered false without touching the dictionary, which would
            // throw on a null key.
            return !string.IsNullOrEmpty(signatureDataHash) && Reviews.ContainsKey(signatureDataHash);
        }

        public static bool TryGet(string signatureDataHash, out CustomAppReview review)
        {
            review = null;
            return !string.IsNullOrEmpty(signatureDataHash) && Reviews.TryGetValue(signatureDataHash, out review);
        }

        /// <summary>
        /// Each read builds a new list of all reviews, sorted oldest ReviewedAtUtc first.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<CustomAppReview> All => Reviews.Values.OrderBy(r => r.ReviewedAtUtc).ToList();

        public static void Mark(CustomAppReview review)
        {
            if (review == null || string.IsNullOrEmpty(review.SignatureHash))
            {
                return;
            }

            // Marking a hash again replaces the earlier review instead of failing.
            Reviews[review.SignatureHash] = review;
        }

        public static void Unmark(string signatureDataHash)
        {
            if (!string.IsNullOrEmpty(signatureDataHash))
            {
                Reviews.TryRemove(signatureDataHash, out _);
            }
        }
    }
}
