/*
 * Shape stores a name and a Kind, and counts constructions in the static Created field. Describe
 * joins the name with Area, which the subclasses override, so a Rectangle or a Circle describes
 * its own area through the base method.
 */
using System;
using System.Collections.Generic;

namespace Example
{
    public enum Kind
    {
        Plain,
        Round,
        Pointed
    }

    public interface IDescribable
    {
        string Describe();
    }

    public class Shape : IDescribable
    {
        public static int Created = 0;

        private string shapeName;
        private Kind shapeKind;

        public Shape(string title, Kind kind)
        {
            shapeName = title;
            shapeKind = kind;
            // Rectangle and Circle both chain to this constructor, so Created counts instances of
            // every subclass in one shared field.
            Created++;
        }

        public string Name
        {
            get { return shapeName; }
        }

        public Kind ShapeKind
        {
            get { return shapeKind; }
        }

        public virtual int Area()
        {
            return 0;
        }

        /// <summary>
        /// Area is virtual, so this call reaches the override: new Rectangle(2, 3).Describe() gives
        /// "rectangle has area 6".
        /// </summary>
        public string Describe()
        {
            return shapeName + " has area " + Area();
        }
    }

    public class Rectangle : Shape
    {
        private int width;
        private int height;

        public Rectangle(int w, int h) : base("rectangle", Kind.Plain)
        {
            width = w;
            height = h;
        }

        public override int Area()
        {
            return width * height;
        }
    }

    public class Circle : Shape
    {
        private double radius;

        public Circle(double r) : base("circle", Kind.Round)
        {
            radius = r;
        }

        public override int Area()
        {
            // A radius of 1.5 gives 6.75, and the cast to int truncates that to 6.
            double a = 3.0 * radius * radius;
            return (int)a;
        }
    }
}
