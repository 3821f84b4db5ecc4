/*
 * Round-trip tests for the MisaZo.Xml serializer and deserializer. The nested classes make up a
 * small object graph with an abstract base type, a list of mixed subclasses, nullable and plain
 * enums, shared references and a NetworkCredential. Both helpers use Drawing as the declared root
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using MisaZo.Xml;
using Xunit;

namespace Tests
{
	public class MisaZoXmlTests
	{
		public abstract class Shape { public string Name { get; set; } }
		public class Circle : Shape { public double Radius { get; set; } }
		public class Square : Shape { public DayOfWeek? Day { get; set; } public Shape Neighbour { get; set; } }
		public class Drawing
		{
			public IList<Shape> Shapes { get; set; } = new List<Shape>();
			public Shape Favourite { get; set; }
			public DayOfWeek Day { get; set; }
			public int? Missing { get; set; }
			public NetworkCredential Login { get; set; }
		}

		static string Serialize(object value)
		{
			var text = new StringWriter();
			// The writer is disposed before the StringWriter is read, so everything it buffered is
			// flushed into the text.
			using (var writer = XmlWriter.Create(text))
				new MisaZo.Xml.XmlSerializer().Serialize(writer, value, typeof(Drawing));
			return text.ToString();
		}

		static Drawing Deserialize(string xml)
		{
			using var reader = XmlReader.Create(new StringReader(xml));
			return (Drawing)new XmlDeserializer().Deserialize(reader, typeof(Drawing));
		}

		[Fact]
		public void Object_graph_survives_serialize_then_deserialize()
		{
			var circle = new Circle { Name = "c", Radius = 1.5 };
			var drawing = new Drawing { Day = DayOfWeek.Friday, Favourite = circle, Login = new NetworkCredential("admin", "secret", "LAB") };
			drawing.Shapes.Add(circle);
			drawing.Shapes.Add(new Square { Name = "s", Day = DayOfWeek.Monday, Neighbour = circle });

			var xml = Serialize(drawing);
			var copy = Deserialize(xml);

			Assert.Equal(DayOfWeek.Friday, copy.Day);
			Assert.Null(copy.Missing);
			var copyCircle = Assert.IsType<Circle>(copy.Shapes[0]);
			var copySquare = Assert.IsType<Square>(copy.Shapes[1]);
			Assert.Equal(1.5, copyCircle.Radius);
			Assert.Equal(DayOfWeek.Monday, copySquare.Day);
			// One circle is referenced from the list, from Favourite and from the square's
			// Neighbour. It must come back as a single instance, not as three copies.
			Assert.Same(copyCircle, copySquare.Neighbour);
			Assert.Same(copyCircle, copy.Favourite);
			Assert.Equal(("admin", "secret", "LAB"), (copy.Login.UserName, copy.Login.Password, copy.Login.Domain));
		}

		[Fact]
		public void Deserializer_reports_a_type_it_cannot_resolve()
		{
			// Renaming the type in the XML leaves it unresolvable, and the error message has to
			// name the unknown type.
			var xml = Serialize(new Drawing { Favourite = new Circle() }).Replace("Circle", "Triangle");

			var ex = Assert.Throws<XmlDeserializeException>(() => Deserialize(xml));
			Assert.Contains("Triangle", ex.Message);

			var foreign = Serialize(new Drawing { Favourite = new Circle() });
			// The circle's type name, up to its closing quote, is replaced by Uri's
			// assembly-qualified name. That type resolves but cannot be assigned to a Shape
			// property, which gives a separate error.
			foreign = foreign.Replace(foreign.Substring(foreign.IndexOf("Tests.MisaZoXmlTests+Circle")).Split('"')[0], typeof(Uri).AssemblyQualifiedName);
			Assert.Contains("is not a Shape", Assert.Throws<XmlDeserializeException>(() => Deserialize(foreign)).Message);
		}
	}
}
