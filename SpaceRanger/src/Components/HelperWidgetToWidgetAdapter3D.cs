/*
 * Editor helper on a Viewport3D. Assigning a widget Id builds a WidgetAdapter3D that holds a clone
 * of that widget, placed and scaled to cover the same screen area Forward units in front of the
 * camera, and copies it to the clipboard as JSON. Setting Point only logs that point's distance to
 * the camera.
 */
using System;
using System.IO;
using System.Text;
using Lime;
using Yuzu;
using Console = System.Console;

namespace SpaceRanger.Components
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Viewport3D))]
	public class HelperWidgetToWidgetAdapter3D : NodeComponent
	{
		[YuzuMember]
		public float Forward { get; set; } = 10;
		
		private Vector3 point;

		/// <summary>
		/// The getter always returns an empty string, and each assignment runs Adapt, so this field
		/// works as a command rather than as stored data.
		/// </summary>
		[TangerineInspect]
		public string AdaptingWidgetId
		{
			get { return string.Empty; }
			set { Adapt(value); }
		}

		[YuzuMember]
		public Vector3 Point
		{
			get { return point; }
			set
			{
				point = value;
				DebugCameraDistance();
			}
		}

		private void DebugCameraDistance()
		{
			if ((Owner as Viewport3D) is null)
			{
				Console.WriteLine("Viewport wasn't found!");
				return;
			}

			var viewport = Owner as Viewport3D;
			
			if (viewport.Camera is null)
			{
				Console.WriteLine("Viewport's camera wasn't found!");
				return;
			}

			var cameraPosition = viewport.Camera.GlobalTransform.Translation;
			var distanceToCamera = (cameraPosition - point).Length;
			Console.WriteLine($"Camera position: {cameraPosition}. Distance to camera: {distanceToCamera}.");
		}

		private void Adapt(string widgetId)
		{
			// The loop never breaks, so root becomes the farthest ancestor that has an
			// AssetBundlePathComponent, or the owner itself if there is none.
			Node root = Owner;
			var parentNode = Owner;
			while ((parentNode = parentNode.Parent) != null)
			{
				if (parentNode.Components.Contains<Node.AssetBundlePathComponent>())
				{
					root = parentNode;
				}
			}

			Viewport3D viewport3D = (Viewport3D) Owner;
			
			if (!(root.FindNode(widgetId) is Widget widget))
			{
				Console.WriteLine($"Can't find widget with Id = \"{widgetId}\"");
				return;
			}

			// Unprojecting the corners of the widget's viewport AABB at the depth of a point
			// Forward units ahead gives world corners with the same on-screen span.
			var global = viewport3D.Camera.GlobalTransform.Forward * Forward + viewport3D.Camera.GlobalTransform.Translation;
			var z = viewport3D.WorldToViewportPoint(global).Z;
			var aabb = widget.CalcAABBInSpaceOf(viewport3D);
			var leftCorner = viewport3D.ViewportToWorldPoint(new Vector3(aabb.A, z));
			var rightCorner = viewport3D.ViewportToWorldPoint(new Vector3(aabb.B, z));

			Widget clone = widget.Clone<Widget>();
			clone.Position = Vector2.Zero;
			clone.Pivot = Vector2.Zero;

			var widgetAdapter = new WidgetAdapter3D
			{
				Id = $"AdapterFor{widgetId}",
				
				Position = leftCorner,
				Rotation = viewport3D.Camera.Rotation,
				
				Nodes =
				{
					new Frame
					{
						Id = "Root",
						Nodes = { clone }
					}
				}
			};

			// Scale is the wanted corner-to-corner distance divided by the distance the unscaled
			// clone spans from leftCorner. The clone's size is taken through its world and adapter
			// transforms, with Y flipped.
			var cloneSize = (Vector3)(clone.Size * clone.LocalToWorldTransform);
			var size = cloneSize * Matrix44.CreateScale(new Vector3(1, -1, 1)) * widgetAdapter.LocalTransform;
			var scale = (leftCorner - rightCorner).Length / (leftCorner - size).Length;
			
			widgetAdapter.Scale = Vector3.One * scale;
			// Once scaled, the adapter moves to the midpoint of the corners, and the centered
			// pivot set next keeps the clone centered on it.
			widgetAdapter.Position = Vector3.Lerp(0.5f, leftCorner, rightCorner);

			clone.Pivot = Vector2.Half;
			
			var node = new Frame();
			node.Nodes.Add(widgetAdapter);

			Frame wrappedNode = node;
			
			var memoryStream = new MemoryStream();
			Lime.Serialization.WriteObject("DummyPath", memoryStream, wrappedNode, Lime.Serialization.Format.JSON);
			Clipboard.Text = Encoding.UTF8.GetString(memoryStream.ToArray());
			Console.WriteLine("WidgetAdaper3D was added to clipboard!");
		}
	}
}
