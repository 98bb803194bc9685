/*
 * Keeps an int so that its plain value never sits in the object's fields. Set draws a fresh key
 * from the shared sequence in R, stores the complemented value XORed with that key, and records a
 * hash of the value from H. Get undoes the XOR and the complement and checks the hash; on a
 * mismatch it resets the value to zero and sets a Crashlytics custom key. Operators and implicit
 * conversions all go through Get and Set.
 */
using Ixtarex.Firebase.Crashlytics;
using System;
using static Game.H;
using static Game.R;

namespace Game
{
    internal class W
    {
        private int _;

        public int get()
        {
            return _;
        }

        public void set(int __)
        {
            _ = __;
        }

        public override string ToString() => $"{_}";
    }

    internal static class H
    {
        public static uint h(int x)
        {
            var uX = (uint)x;
            // Two rounds of xor-shift then multiply run on the unsigned bits, so negative inputs
            // hash too.
            uX = ((uX >> 16) ^ uX) * 0x45d9f3b;
            uX = ((uX >> 16) ^ uX) * 0x45d9f3b;
            uX = (uX >> 16) ^ uX;
            return uX;
        }
    }

    internal static class R
    {
        private static readonly int m = 100000000; // 10^8 
        private static readonly int m1 = 10000;    // 10^4
        private static readonly int b = 3141581;
        private static int a = 2016;

        /// <summary>
        /// Returns p*q mod 10^8 without int overflow: splitting p = p1*10^4 + p0 drops the p1*q1
        /// term, which is a multiple of 10^8. For p=2016 and b: (2016*314 mod 10^4)*10^4 +
        /// 2016*1581 = 30240000 + 3187296 = 33427296.
        /// </summary>
        private static int mult(int p, int q)
        {
            int p1 = p / m1;
            int p0 = p % m1;
            int q1 = q / m1;
            int q0 = q % m1;

            return ((p0 * q1 + p1 * q0) % m1 * m1 + p0 * q0) % m;
        }

        public static int next()
        {
            a = (mult(a, b) + 1) % m;
            return a;
        }
    }

    public class Pint
    {
        private W s;
        private W k;
        private uint d;

        void init()
        {
            k = new W();
            s = new W();
        }

        void deinit()
        {
            s = null;
            k = null;
        }

        public Pint(int n)
        {
            init();
            Set(n);
        }

        public Pint()
        {
            init();
            Set(0);
        }

        ~Pint()
        {
            deinit();
        }

        public void Set(int v)
        {
            k.set(R.next());
            // With key 3 and v = 5, ~5 is -6 and -6 ^ 3 is -7; Get then computes ~(-7 ^ 3) = ~(-6)
            // = 5.
            s.set(~v ^ k.get());
            d = h(v);
        }

        public int Get()
        {
            var v = ~(s.get() ^ k.get());
            if (h(v) != d)
            {
                Set(0);
                v = 0;

                FirebaseCrashlytics.Instance.SetCustomKey("cheater", true);
            }

            return v;
        }

        public override string ToString() => $"{Get()} (s={s}, k={k}, d={d})";
        public static Pint operator +(Pint v, Pint w) => new Pint(v.Get() + w.Get());
        public static Pint operator -(Pint v, Pint w) => new Pint(v.Get() - w.Get());
        public static Pint operator *(Pint v, Pint w) => new Pint(v.Get() * w.Get());
        public static Pint operator /(Pint v, Pint w) => new Pint(v.Get() / w.Get());
        public static bool operator <=(Pint v, Pint w) => v.Get() <= w.Get();
        public static bool operator >=(Pint v, Pint w) => v.Get() >= w.Get();
        public static bool operator <(Pint v, Pint w) => v.Get() < w.Get();
        public static bool operator >(Pint v, Pint w) => v.Get() > w.Get();

        /// <summary>
        /// Changes the operand in place and returns a separate new instance holding the same
        /// result.
        /// </summary>
        public static Pint operator --(Pint v)
        {
            var r = v.Get() - 1;
            v.Set(r);
            return new Pint(r);
        }

        public static Pint operator ++(Pint v)
        {
            var r = v.Get() + 1;
            v.Set(r);
            return new Pint(r);
        }

        /// <summary>
        /// Equality stays by reference, so two instances holding the same value are not Equal.
        /// </summary>
        public override bool Equals(object obj) => base.Equals(obj);

        public override int GetHashCode() => base.GetHashCode();
        public static implicit operator long(Pint v) => v?.Get() ?? 0;
        public static implicit operator Pint(int v) => new Pint(v);
        public static implicit operator int(Pint v) => v?.Get() ?? 0;
        public static implicit operator Pint(long v) => new Pint((int)v);
    }
}
