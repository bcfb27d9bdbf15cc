/*
 * Picks a hash-table capacity from a fixed ascending list of primes. It returns the first prime
 * that is larger than one and a half times the requested size.
 */
namespace Evbedex
{
    using System;

    public class HashPrimes
    {
        public static int PrimeLookup(long size)
        {
            int[] Primes = new int[] {53, 97, 193, 389, 769, 1543, 3079, 6151,
                            12289, 24593, 49157, 98317, 196613, 393241, 786433,
                            1162687, 1395263, 1572869, 2009191, 2411033,
                            3145739, 4166287, 4999559, 6291469, 12582917,
                            25165843, 50331653, 100663319, 201326611, 402653189,
                            805306457, 1610612741};

            int prime = Primes[0];
            for (int i = 0; i < Primes.Length; i++)
            {
                prime = Primes[i];
                // For size 100 the threshold is 150, which 53 and 97 miss, so 193 is returned. A
                // size of 1073741828 or more passes every prime and throws.
                if (size * 1.5 < prime)     // Primes choosen for this load factor
                {
                    return prime;
                }
            }

            throw new Exception("hash table size (" + size + ") exceeds maximum");
        }
    }
}
