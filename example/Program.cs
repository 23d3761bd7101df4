/*
 * Runs a fixed series of console demonstrations from Main, top to bottom: integer arithmetic over
 * an array, a long factorial, a digit sum, branching on derived flags, string scanning, a list of
 * Shape objects, a sorted int list, an Inventory used through out and ref arguments, and a caught
 * exception. Square and KindText are the only helpers defined here, and Main calls both.
 */
using System;
using System.Collections.Generic;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// This is plain int multiplication, so the result wraps for |x| above 46340 unless checked
        /// arithmetic is on; Square(7) gives 49.
        /// </summary>
        public static int Square(int x)
        {
            return x * x;
        }

        public static string KindText(Kind kind)
        {
            // Cases match by value, and any Kind without its own case falls to default; Main's
            // Kind.Pointed shape therefore prints "other".
            switch (kind)
            {
                case Kind.Plain:
                    return "plain";
                case Kind.Round:
                    return "round";
                default:
                    return "other";
            }
        }

        public static void Main(string[] args)
        {
            Console.WriteLine("Example start");

            int[] numbers = new int[] { 4, 8, 15, 16, 23, 42 };
            int sum = 0;
            for (int i = 0; i < numbers.Length; i++)
            {
                sum += numbers[i];
            }
            // Division and remainder bind tighter than +, so they are computed as ints before
            // joining: a sum of 108 gives an average of 108/6 = 18 and a rest of 8.
            Console.WriteLine("Sum: " + sum + ", average: " + sum / numbers.Length + ", rest: " + sum % 10);

            long factorial = 1;
            // factorial is long because 15! = 1307674368000 exceeds the int range; each i is
            // widened to long in the product.
            for (int i = 1; i <= 15; i++)
            {
                factorial = factorial * i;
            }
            Console.WriteLine($"15! = {factorial}");

            int digits = 12345;
            int digitSum = 0;
            // Each pass peels off the last decimal digit: 12345 gives 5+4+3+2+1 = 15. A start of
            // zero or below skips the loop and leaves 0.
            while (digits > 0)
            {
                digitSum += digits % 10;
                digits = digits / 10;
            }
            Console.WriteLine("Digit sum: " + digitSum);

            double root = Math.Sqrt(16.0) + 0.5;
            bool even = sum % 2 == 0;
            bool large = sum > 100;
            // && binds tighter than ||. With sum 108, even and large are both true and root is
            // 4.5, so Case A fails and Case B prints (int)9.0 = 9.
            if (even && !large || root > 10.0)
            {
                Console.WriteLine("Case A");
            }
            else if (even || large)
            {
                Console.WriteLine("Case B, root x 2 = " + (int)(root * 2.0));
            }
            else
            {
                Console.WriteLine("Case C");
            }
            Console.WriteLine("Max: " + Math.Max(Square(7), 50) + ", abs: " + Math.Abs(3 - 10));

            string word = "converter";
            int vowels = 0;
            for (int i = 0; i < word.Length; i++)
            {
                char c = word[i];
                // Only lowercase vowels count: "converter" has o, e and e, giving 3.
                if (c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u')
                {
                    vowels++;
                }
            }
            string upper = word.Substring(0, 4).ToUpper();
            Console.WriteLine($"Word {word} has {word.Length} letters, {vowels} vowels, starts {upper}");
            if (word.Contains("vert"))
            {
                Console.WriteLine("It contains vert");
            }

            List<Shape> shapes = new List<Shape>();
            shapes.Add(new Rectangle(3, 4));
            shapes.Add(new Circle(2.0));
            shapes.Add(new Shape("dot", Kind.Pointed));
            foreach (Shape s in shapes)
            {
                Console.WriteLine(s.Describe() + " (" + KindText(s.ShapeKind) + ")");
            }
            IDescribable first = shapes[0];
            Console.WriteLine("First: " + first.Describe() + ", second: " + shapes[1].Name);
            Console.WriteLine("Shapes: " + shapes.Count + ", created: " + Shape.Created);

            List<int> values = new List<int>();
            values.Add(42);
            values.Add(7);
            values.Add(19);
            values.Add(3);
            values.Add(25);
            // Sort orders the list ascending in place, so the loop builds "3 7 19 25 42 " with a
            // trailing space, and values[0] is 3.
            values.Sort();
            string line = "";
            foreach (int v in values)
            {
                line = line + v + " ";
            }
            Console.WriteLine("Sorted: " + line + "first " + values[0]);

            Inventory inv = new Inventory("nobody");
            inv.Owner = "Ann";
            inv.Put("apple", 5);
            inv.Put("pear", 3);
            inv.Put("apple", 2);
            int found;
            if (inv.TryFind("apple", out found))
            {
                Console.WriteLine(inv.Owner + " has " + found + " apples");
            }
            if (!inv.TryFind("plum", out found))
            {
                Console.WriteLine("No plums");
            }
            int total = inv.Get("apple") + inv.Get("pear");
            // ref lets AddBonus assign to total itself; the next line prints whatever value it
            // leaves there.
            Inventory.AddBonus(ref total, 10);
            Console.WriteLine("Total with bonus: " + total);

            // If Put throws, the rest of the try block is skipped and the catch prints the
            // message; finally prints Checked either way.
            try
            {
                inv.Put("fig", -1);
                Console.WriteLine("Not reached");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                Console.WriteLine("Checked");
            }

            Console.WriteLine("Example end");
        }
    }
}
