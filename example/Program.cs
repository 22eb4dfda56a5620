/*
 * Builds the scene and then turns each non-empty input line into one scene action, echoing the
 * line first. Run splits the line into words, calls the matching PlanetScene method, then runs one
 * frame and resets the scroll axis; frames and show skip that extra frame. A KeyNotFoundException
 * prints its message. Format, index and argument errors print the usage text. Any other exception
 * leaves Main.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start: builds and loads the scene, then reads one command a line from standard input; one
/// frame runs after each input command.
/// </summary>
public static class Program {
	const string Usage = "commands: frames N | click TILE [left|right|middle] | enter TILE | exit TILE | press NAME | drag TILE left|right|middle DX DY [STEPS] | alt on|off | scroll AMOUNT | show TILE|NAME";

	public static void Main() {
		// With the invariant culture, numbers are parsed and printed with a dot on any machine, so
		// "1.5" reads the same everywhere.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		var scene = new PlanetScene();
		string line;
		while ((line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0) continue;
			Console.WriteLine("> " + line);
			try {
				Run(scene, line);
			} catch (KeyNotFoundException e) {
				Console.WriteLine(e.Message);
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
				Console.WriteLine("not understood: " + line + " (" + Usage + ")");
			}
		}
	}

	/// <summary>
	/// These ids match the pointer ids that PlanetScene uses for the left, right and middle
	/// buttons.
	/// </summary>
	static int Button(string name) => name switch { "left" => -1, "right" => -2, "middle" => -3, _ => throw new FormatException() };

	static void Run(PlanetScene scene, string line) {
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// rest keeps the inner spaces, so press and show can name objects such as "Main Camera".
		string rest = line.Substring(w[0].Length).Trim();
		switch (w[0]) {
			case "frames": scene.Frame(int.Parse(w[1])); return;
			case "show": Show(scene, rest); return;
			case "click": scene.Click(Tile(scene, w[1]), w.Length > 2 ? Button(w[2]) : -1); break;
			case "enter": scene.Enter(Tile(scene, w[1])); break;
			case "exit": scene.Exit(Tile(scene, w[1])); break;
			// Only the step count is optional, with a default of 1; a drag with fewer than five
			// words fails on the index and prints the usage.
			case "drag": scene.Drag(Tile(scene, w[1]), Button(w[2]), float.Parse(w[3]), float.Parse(w[4]), w.Length > 5 ? int.Parse(w[5]) : 1); break;
			// The key stays held until a matching "alt off".
			case "alt": Input.SetKey("left alt", w[1] == "on" ? true : w[1] == "off" ? false : throw new FormatException()); break;
			case "scroll": Input.SetAxis("Mouse ScrollWheel", float.Parse(w[1])); break;
			case "press":
				GameObject target = GameObject.Find(rest);
				if (!target) throw new KeyNotFoundException("no object named " + rest);
				scene.Press(target);
				break;
			default: throw new FormatException();
		}
		// Every action command is followed by exactly one frame.
		scene.Frame();
		// Resetting the axis means a "scroll 0.5" is seen during only the single frame that
		// follows it.
		Input.SetAxis("Mouse ScrollWheel", 0);
	}

	static GameObject Tile(PlanetScene scene, string index) {
		int i = int.Parse(index);
		GameVert[] tiles = scene.Planet.GetComponent<TileManager>().gameVerts;
		// A bad index gives a readable message instead of an index error.
		if (i < 0 || i >= tiles.Length) throw new KeyNotFoundException("no tile " + index);
		return tiles[i].gameObject;
	}

	/// <summary>
	/// Prints a tile, or every active object of that name: its pose, its children by name with
	/// counts, and each component's public values of plain types.
	/// </summary>
	static void Show(PlanetScene scene, string what) {
		// All-digit text picks a tile; any other text picks every object whose name matches
		// exactly.
		GameObject[] targets = int.TryParse(what, out _) ? new[] { Tile(scene, what) }
			: UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == what).ToArray();
		if (targets.Length == 0) Console.WriteLine("no object named " + what);
		foreach (GameObject g in targets) {
			Transform t = g.transform;
			Console.WriteLine(g.name + (g.activeSelf ? "" : " (inactive)") + ": position " + t.position + " localRotation " + t.localEulerAngles + " localScale " + t.localScale);
			// A name shared by several children prints once with its count, for example "name x3".
			var children = t.Cast<Transform>().GroupBy(c => c.name).Select(c => c.Count() > 1 ? c.Key + " x" + c.Count() : c.Key);
			Console.WriteLine("  children: " + string.Join(", ", children));
			foreach (Component c in g.GetComponents<Component>().Where(c => c is not Transform))
				Console.WriteLine("  " + c.GetType().Name + ": " + Values(c));
		}
	}

	// Reading mesh or material would copy the shared one, as in the engine; they are left out.
	static readonly string[] skipped = { "transform", "gameObject", "name", "tag", "mesh", "material" };

	/// <summary>
	/// Lists public instance fields and readable, non-indexed properties. Members that Format
	/// cannot print, and getters that throw, are dropped.
	/// </summary>
	static string Values(object o) {
		var members = o.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public)
			.Where(m => (m is FieldInfo || m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0) && !skipped.Contains(m.Name));
		return string.Join(" ", members.Select(m => {
			try {
				string v = Format(m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o));
				return v == null ? null : m.Name + "=" + v;
			} catch (TargetInvocationException) {
				return null;
			}
		}).Where(s => s != null));
	}

	/// <summary>
	/// Floats print with at most four decimals, so 0.30000001 prints as "0.3". A destroyed Unity
	/// object prints as "null". A collection that is not a dictionary shows only its count.
	/// </summary>
	static string Format(object v) {
		switch (v) {
			case null: return "null";
			case UnityEngine.Object u: return u ? u.name : "null";
			case float f: return f.ToString("0.####");
			case string or bool or int or Enum or Vector2 or Vector3 or Vector4 or Color or Quaternion: return v.ToString();
			case IDictionary d:
				return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Format(k) + ": " + (d[k] is UnityEngine.Object ? Format(d[k]) : Values(d[k])))) + "}";
			case ICollection c: return "[" + c.Count + "]";
			default: return null;
		}
	}
}
