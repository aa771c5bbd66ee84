using System.IO;
using System.Text.Json;
using Godot;

namespace PelroVex.Tiled;

/// <summary>
/// Builds a Node2D from a Tiled JSON map (.tmj) in the shape World reads: the map's custom
/// properties and size as metadata, a TileMap per tile layer and a Node2D per object layer with
/// one Node2D per object. Only uncompressed tile data (a JSON array of gids) is read.
/// </summary>
public static class Importer {
	public static Node2D Import(string path) {
		using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
		JsonElement map = document.RootElement;

		Node2D root = new Node2D();
		root.Name = Path.GetFileNameWithoutExtension(path);

		Godot.Collections.Array properties = new Godot.Collections.Array();
		if (map.TryGetProperty("properties", out JsonElement mapProperties)) {
			foreach (JsonElement property in mapProperties.EnumerateArray()) {
				Godot.Collections.Dictionary dict = new Godot.Collections.Dictionary();
				dict["name"] = property.GetProperty("name").GetString();
				dict["value"] = ToVariant(property.GetProperty("value"), null);
				properties.Add(dict);
			}
		}
		root.SetMeta("MapProperties", properties);
		root.SetMeta("MapWidth", map.GetProperty("width").GetInt32());
		root.SetMeta("MapHeight", map.GetProperty("height").GetInt32());

		foreach (JsonElement layer in map.GetProperty("layers").EnumerateArray()) {
			switch (layer.GetProperty("type").GetString()) {
				case "tilelayer":
					AddTileLayer(root, layer);
					break;
				case "objectgroup":
					AddObjectLayer(root, layer);
					break;
			}
		}

		return root;
	}

	private static void AddTileLayer(Node2D root, JsonElement layer) {
		TileMap tileMap = new TileMap();
		tileMap.Name = layer.GetProperty("name").GetString();
		root.AddChild(tileMap);
		tileMap.Owner = root;

		int width = layer.GetProperty("width").GetInt32();
		int i = 0;
		foreach (JsonElement gid in layer.GetProperty("data").EnumerateArray()) {
			// Gids may carry flip flags in their high bits, so they are read as 64-bit numbers.
			if (gid.GetInt64() != 0) {
				tileMap.SetCell(0, new Vector2I(i % width, i / width), 0, Vector2I.Zero);
			}
			i++;
		}
	}

	private static void AddObjectLayer(Node2D root, JsonElement layer) {
		Node2D group = new Node2D();
		group.Name = layer.GetProperty("name").GetString();
		root.AddChild(group);
		group.Owner = root;

		foreach (JsonElement obj in layer.GetProperty("objects").EnumerateArray()) {
			Node2D node = new Node2D();
			string name = obj.TryGetProperty("name", out JsonElement nameElement) ? nameElement.GetString() : string.Empty;
			node.Name = string.IsNullOrEmpty(name) ? obj.GetProperty("id").GetInt32().ToString() : name;
			node.Position = new Vector2(GetFloat(obj, "x"), GetFloat(obj, "y"));

			// Tiled 1.9 and later write the object's type as "class".
			string type = GetString(obj, "type");
			if (string.IsNullOrEmpty(type)) {
				type = GetString(obj, "class");
			}
			node.SetMeta("Type", type);

			if (obj.TryGetProperty("properties", out JsonElement objProperties)) {
				foreach (JsonElement property in objProperties.EnumerateArray()) {
					node.SetMeta(property.GetProperty("name").GetString(), ToVariant(property.GetProperty("value"), GetString(property, "type")));
				}
			}

			group.AddChild(node);
			node.Owner = root;

			CollisionShape2D shape = new CollisionShape2D();
			shape.Shape = new RectangleShape2D() { Size = new Vector2(GetFloat(obj, "width"), GetFloat(obj, "height")) };
			node.AddChild(shape);
			shape.Owner = root;
		}
	}

	/// <summary>
	/// Bools stay bools, "int" properties become ints, other numbers doubles and anything else
	/// text.
	/// </summary>
	private static Variant ToVariant(JsonElement value, string type) {
		switch (value.ValueKind) {
			case JsonValueKind.True:
			case JsonValueKind.False:
				return value.GetBoolean();
			case JsonValueKind.Number:
				if (type == "int") {
					return value.GetInt32();
				}
				return value.GetDouble();
			case JsonValueKind.String:
				return value.GetString();
			default:
				return value.GetRawText();
		}
	}

	private static string GetString(JsonElement element, string name) {
		return element.TryGetProperty(name, out JsonElement value) ? value.GetString() : string.Empty;
	}

	private static float GetFloat(JsonElement element, string name) {
		return element.TryGetProperty(name, out JsonElement value) ? value.GetSingle() : 0f;
	}
}
