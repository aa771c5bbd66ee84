/*
 * Builds the game's node tree in code: each node is created, placed and then wired into the fields
 * its script reads, using Object.Set with the field's name as a string. Build adds the root's
 * children in order and passes the battle, main menu and file menu subtrees to helpers, while Add,
 * AddLabel and SetChoice do the repeated creating and placing. The entity and the item and equip
 * rows are built outside the tree and packed into PackedScenes, which keep only nodes whose Owner
 * is the packed root. The field names here must match the script fields exactly, so renaming a
 * field on either side requires the same change on the other.
 */
using Godot;

namespace PelroVex;

/// <summary>
/// The start: builds the tree that the game's main scene holds (every node with the children and
/// exported values its code reads) and hands it to the engine. Art is a blank placeholder.
/// </summary>
public static class MainScene
{
	/// <summary>
	/// The whole tree is built before anything is passed on, so every field below is wired by the
	/// time StandIn.Run receives the root.
	/// </summary>
	public static int Main() => StandIn.Run(Build());

	public static Node Build()
	{
		var root = new Node { Name = "Main" };

		var world = Add<World>(root, "World");
		// The camera is both a child of World and the value of its _camera field, so the field and
		// the child are the same node.
		world.Set("_camera", Add<Camera2D>(world, "Camera"));
		// The entity is never added under the root; it exists only packed into World's
		// _entityNode.
		var entity = new Entity { Name = "Entity" };
		var sprite = Add<AnimatedSprite>(entity, "Sprite");
		// Pack keeps only descendants whose Owner is the packed root, so without this the sprite
		// would be missing from the packed entity; the owner is set after Add because an owner
		// must already be an ancestor.
		sprite.Owner = entity;
		entity.Set("_sprite", sprite);
		world.Set("_entityNode", Pack(entity));

		BuildBattle(root);

		// Passing false hides the node from the start; Add applies this only to a Control or a
		// Node2D.
		var info = Add<InfoPanel>(root, "InfoPanel", 100, 4, false);
		info.Set("_label", AddLabel(info, "Label", 8, 4));

		var pointers = Add<SelectPointers>(root, "SelectPointers");
		// Siblings cannot share a name, so the engine renames the repeated Pointer nodes as they
		// are added; the array stored in _selectPointers holds them in order.
		var pointerList = new SelectPointer[3];
		for (int i = 0; i < pointerList.Length; i++)
		{
			pointerList[i] = Add<SelectPointer>(pointers, "Pointer", 0, 0, false);
			AddLabel(pointerList[i], "Glyph", 0, 0, "v");
		}
		pointers.Set("_selectPointers", pointerList);

		var outlines = Add<SelectOutlines>(root, "SelectOutlines");
		// Each outline is a bare hidden SelectOutline with no children.
		var outlineList = new SelectOutline[3];
		for (int i = 0; i < outlineList.Length; i++)
			outlineList[i] = Add<SelectOutline>(outlines, "Outline", 0, 0, false);
		outlines.Set("_selectOutlines", outlineList);

		var textbox = Add<Textbox>(root, "Textbox", 0, 20, false);
		textbox.Set("_textLabel", Add<RichTextLabel>(textbox, "Text", 16, 8));
		// Both masks are black ColorRects at the textbox origin, and no size is set for them here.
		var topMask = Add<ColorRect>(textbox, "TopMask");
		var bottomMask = Add<ColorRect>(textbox, "BottomMask");
		topMask.Color = bottomMask.Color = Colors.Black;
		textbox.Set("_topMask", topMask);
		textbox.Set("_bottomMask", bottomMask);
		var textChoice = Add<TextboxChoice>(textbox, "Choice", 200, -40, false);
		// No option texts are given, so count 3 makes three empty fields for the textbox to fill.
		SetChoice(textChoice, 3);
		textbox.Set("_textChoice", textChoice);

		BuildMainMenu(root);

		var escape = Add<EscapeMenu>(root, "EscapeMenu", 120, 90, false);
		// With count 0 and two options, the field count comes from the options: Resume at y 4 and
		// Quit at y 18.
		SetChoice(escape, 0, "Resume", "Quit");

		var title = Add<Title>(root, "Title", 0, 0, false);
		AddLabel(title, "Name", 100, 60, "Cross Tempus");
		var titleChoice = Add<TextChoice>(title, "Choice", 120, 140);
		SetChoice(titleChoice, 0, "New Game", "Load", "Quit");
		title.Set("_textChoice", titleChoice);
		// The title's load menu is a second FileMenu built directly under the root, separate from
		// the main menu's own FileMenu.
		title.Set("_fileMenu", BuildFileMenu(root, "LoadMenu"));

		var fader = Add<Fader>(root, "Fader");
		fader.Color = Colors.Black;
		fader.Size = new Vector2(320, 240);

		var log = Add<LogText>(root, "LogText", 0, 0, false);
		log.Set("_label", Add<RichTextLabel>(log, "Text", 4, 4));

		Add<Music>(root, "Music");
		var sounds = Add<Sounds>(root, "Sounds");
		var players = new AudioStreamPlayer[4];
		for (int i = 0; i < players.Length; i++)
			players[i] = Add<AudioStreamPlayer>(sounds, "Player");
		sounds.Set("_queue", players);

		// Bootup is added last, so it is the final child of the root in tree order.
		Add<Bootup>(root, "Bootup");
		return root;
	}

	private static void BuildBattle(Node root)
	{
		var battle = Add<Battle>(root, "Battle", 0, 0, false);
		var pops = Add<TextPops>(battle, "TextPops");
		// The curve rises from 0 at the start to 1 at 0.3 and then stays at 1; all four pops share
		// this one Curve object, so editing it changes every pop.
		var curve = new Curve();
		curve.AddPoint(new Vector2(0, 0));
		curve.AddPoint(new Vector2(0.3f, 1));
		curve.AddPoint(new Vector2(1, 1));
		var popList = new TextPop[4];
		for (int i = 0; i < popList.Length; i++)
		{
			popList[i] = Add<TextPop>(pops, "Pop");
			popList[i].Set("_curve", curve);
		}
		pops.Set("_textPops", popList);

		var main = Add<MainPanel>(battle, "MainPanel", 0, 176);
		for (int i = 1; i <= 3; i++)
		{
			// Each panel sits 8 pixels further right than the last: x is 96, 104 and 112 for
			// panels 1 to 3, which fill _actionPanel1 to _actionPanel3.
			var action = Add<ActionPanel>(main, "ActionPanel" + i, 96 + (i - 1) * 8, 4, false);
			var actionPointer = AddLabel(action, "Pointer", 0, 0, ">");
			actionPointer.Visible = false;
			action.Set("_pointer", actionPointer);
			action.Set("_attackLabel", AddLabel(action, "Attack", 10, 4, "Attack"));
			action.Set("_techLabel", AddLabel(action, "Tech", 10, 18, "Tech"));
			action.Set("_itemLabel", AddLabel(action, "Item", 10, 32, "Item"));
			main.Set("_actionPanel" + i, action);
		}
		foreach (string name in new[] { "ItemPanel", "TechPanel" })
		{
			// The two panels differ only in type; both get the same pointer and the same three
			// labels at y 4, 18 and 32.
			Node panel = name == "ItemPanel" ? Add<ItemPanel>(main, name, 96, 4, false) : Add<TechPanel>(main, name, 96, 4, false);
			panel.Set("_pointer", AddLabel(panel, "Pointer", 0, 0, ">"));
			for (int i = 1; i <= 3; i++)
				panel.Set("_label" + i, AddLabel(panel, "Label" + i, 10, 4 + (i - 1) * 14));
			// The field name comes from the node name with its first letter lowercased: ItemPanel
			// gives _itemPanel and TechPanel gives _techPanel.
			main.Set("_" + char.ToLower(name[0]) + name.Substring(1), panel);
		}
		var left = Add<LeftPanel>(main, "LeftPanel", 4, 4);
		for (int i = 1; i <= 3; i++)
			left.Set("_label" + i, AddLabel(left, "Label" + i, 4, 4 + (i - 1) * 14));
		main.Set("_leftPanel", left);
		var right = Add<RightPanel>(main, "RightPanel", 176, 4);
		var members = new Member[3];
		for (int i = 0; i < members.Length; i++)
		{
			// Members are 14 pixels apart, at y 4, 18 and 32, and each gets a name, HP and MP
			// label plus a time bar.
			members[i] = Add<Member>(right, "Member", 4, 4 + i * 14);
			members[i].Set("_nameLabel", AddLabel(members[i], "Name", 0, 0));
			members[i].Set("_hpLabel", AddLabel(members[i], "Hp", 50, 0));
			members[i].Set("_mpLabel", AddLabel(members[i], "Mp", 80, 0));
			members[i].Set("_progressBar", Add<ProgressBar>(members[i], "TimeBar", 100, 4));
		}
		right.Set("_members", members);
		main.Set("_rightPanel", right);
		battle.Set("_textPops", pops);
		battle.Set("_mainPanel", main);
	}

	private static void BuildMainMenu(Node root)
	{
		var menu = Add<MainMenu>(root, "MainMenu", 0, 0, false);
		menu.Set("_pointer", AddLabel(menu, "Pointer", 0, 0, ">"));
		var iconContainer = Add<Control>(menu, "Icons", 8, 216);
		menu.Set("_iconContainer", iconContainer);
		// These names come in the same order as the _menus array set at the end of this method, so
		// icon i and menu i name the same entry, with Save paired with the FileMenu; icons sit 52
		// pixels apart, from x 0 to x 260.
		string[] names = { "Equip", "Item", "Tech", "Swap", "Config", "Save" };
		var icons = new Control[names.Length];
		for (int i = 0; i < names.Length; i++)
			icons[i] = AddLabel(iconContainer, names[i], i * 52, 0, names[i]);
		menu.Set("_icons", icons);

		var equip = Add<EquipMenu>(menu, "EquipMenu", 0, 0, false);
		var characterPanels = new CharacterPanel[3];
		for (int i = 0; i < characterPanels.Length; i++)
		{
			characterPanels[i] = Add<CharacterPanel>(equip, "CharacterPanel", 12, 4 + i * 60);
			SetCharacterLabels(characterPanels[i]);
		}
		equip.Set("_characterPanels", characterPanels);
		var equipPanel = Add<EquipPanel>(equip, "EquipPanel");
		equipPanel.Set("_portrait", Add<TextureRect>(equipPanel, "Portrait"));
		// Each label's node name is its field name without the underscore; the first 13 labels run
		// down x 250 from y 4 in steps of 14, ending at y 172, and the four slot labels sit at x
		// 166 at y 88, 102, 116 and 130.
		string[] equipLabels = { "_nameLabel", "_levelLabel", "_classLabel", "_pwrLabel", "_hitLabel", "_magLabel", "_mdefLabel",
			"_spdLabel", "_evadeLabel", "_defLabel", "_critLabel", "_expLabel", "_nextLabel", "_weaponLabel", "_helmetLabel",
			"_armorLabel", "_accLabel" };
		// Stats in the right column; the slots beside the slot pointer's rows (Weapon, Helmet, Armor, Accessory).
		for (int i = 0; i < equipLabels.Length; i++)
			equipPanel.Set(equipLabels[i], AddLabel(equipPanel, equipLabels[i].Substring(1), i < 13 ? 250 : 166, i < 13 ? 4 + i * 14 : 88 + (i - 13) * 14));
		equip.Set("_mainPanel", equipPanel);
		var equipList = Add<EquipList>(equip, "EquipList", 0, 260);
		equipList.Set("header", AddLabel(equipList, "Header", 8, 0));
		equipList.Set("_rowParent", Add<Control>(equipList, "Rows"));
		var equipRow = new EquipItemRow { Name = "Row" };
		// The label is owned by the row before Pack, or the packed row would have no name label.
		equipRow.Set("_nameLabel", Owned(AddLabel(equipRow, "Name", 0, 0), equipRow));
		equipList.Set("_rowScene", Pack(equipRow));
		equip.Set("_equipList", equipList);
		equip.Set("_pointer", AddLabel(equip, "Pointer", 0, 0, ">"));
		equip.Set("_goldLabel", AddLabel(equip, "Gold", 240, 200));
		equip.Set("_timeLabel", AddLabel(equip, "Time", 240, 186));

		var items = Add<ItemMenu>(menu, "ItemMenu", 0, 0, false);
		var itemPointer = AddLabel(items, "Pointer", 0, 0, ">");
		itemPointer.Size = new Vector2(8, 8);
		items.Set("_pointer", itemPointer);
		items.Set("_scrollBar", AddLabel(items, "ScrollBar", 300, 8, "|"));
		var itemContainer = Add<Control>(items, "Container", 4, 4);
		itemContainer.Size = new Vector2(300, 180);
		items.Set("_itemContainer", itemContainer);
		items.Set("_rowParent", Add<Control>(itemContainer, "Rows"));
		// This row is packed the same way as the equip row; its three labels, at x 0, 150 and 190,
		// are each owned by the row so Pack keeps them.
		var itemRow = new ItemRow { Name = "Row" };
		itemRow.Set("_nameLabel", Owned(AddLabel(itemRow, "Name", 0, 0), itemRow));
		itemRow.Set("_amountLabel", Owned(AddLabel(itemRow, "Amount", 150, 0), itemRow));
		itemRow.Set("_typeLabel", Owned(AddLabel(itemRow, "Type", 190, 0), itemRow));
		items.Set("_rowScene", Pack(itemRow));
		items.Set("_descLabel", AddLabel(items, "Description", 8, 190));

		var tech = Add<TechMenu>(menu, "TechMenu", 0, 0, false);
		AddLabel(tech, "Title", 8, 8, "Tech");
		var swap = Add<SwapMenu>(menu, "SwapMenu", 0, 0, false);
		AddLabel(swap, "Title", 8, 8, "Swap");
		var swapChar = Add<SwapCharPanel>(swap, "SwapCharPanel", 8, 24);
		// SetCharacterLabels takes a CharacterPanel, so SwapCharPanel has to derive from it, and
		// it gets the same six labels as the equip panels.
		SetCharacterLabels(swapChar);
		swapChar.Set("_charImage", Add<TextureRect>(swapChar, "Image"));
		var swapInfo = Add<SwapInfoPanel>(swap, "SwapInfoPanel", 160, 24);
		foreach (string label in new[] { "_expLabel", "_nextLabel", "_WeaponLabel", "_ArmorLabel", "_HelmetLabel", "_AccessoryLabel" })
			swapInfo.Set(label, AddLabel(swapInfo, label.Substring(1), 4, 4));
		var config = Add<ConfigMenu>(menu, "ConfigMenu", 0, 0, false);
		AddLabel(config, "Title", 8, 8, "Config");

		// The same helper builds the title's LoadMenu, so the two menus share a layout but are
		// separate nodes.
		var file = BuildFileMenu(menu, "FileMenu");
		menu.Set("_menus", new Control[] { equip, items, tech, swap, config, file });
	}

	private static FileMenu BuildFileMenu(Node parent, string name)
	{
		var file = Add<FileMenu>(parent, name, 0, 0, false);
		var slots = new SaveSlot[10];
		for (int i = 0; i < slots.Length; i++)
		{
			// Save slots are 40 pixels apart starting at y 30, so slot 0 is at y 30 and slot 9 is
			// at y 390.
			slots[i] = Add<SaveSlot>(file, "Slot", 40, 30 + i * 40);
			slots[i].Set("_chapterLabel", AddLabel(slots[i], "Chapter", 16, 8));
		}
		file.Set("_saveSlots", slots);
		var partySlots = new PartySlot[3];
		for (int i = 0; i < partySlots.Length; i++)
		{
			partySlots[i] = Add<PartySlot>(file, "PartySlot", 200, 30 + i * 40);
			partySlots[i].Set("_icon", Add<TextureRect>(partySlots[i], "Icon"));
			partySlots[i].Set("_nameLabel", AddLabel(partySlots[i], "Name", 20, 0));
			partySlots[i].Set("_levelLabel", AddLabel(partySlots[i], "Level", 20, 12));
			partySlots[i].Set("_hpLabel", AddLabel(partySlots[i], "Hp", 60, 0));
			partySlots[i].Set("_mpLabel", AddLabel(partySlots[i], "Mp", 60, 12));
		}
		file.Set("_partySlots", partySlots);
		file.Set("_pointer", AddLabel(file, "Pointer", 0, 0, ">"));
		file.Set("_saveLoadLabel", AddLabel(file, "Mode", 8, 4));
		file.Set("_locationLabel", AddLabel(file, "Location", 200, 160));
		file.Set("_goldLabel", AddLabel(file, "Gold", 200, 174));
		file.Set("_timeLabel", AddLabel(file, "Time", 200, 188));
		return file;
	}

	private static void SetCharacterLabels(CharacterPanel panel)
	{
		// Labels fill a two-column grid by index: even i at x 0, odd i at x 70, row y at (i / 2) *
		// 14, which puts name and level at y 0, HP and MP at 14, and attack and defense at 28.
		string[] labels = { "_nameLabel", "_levelLabel", "_hpLabel", "_mpLabel", "_atkLabel", "_defLabel" };
		for (int i = 0; i < labels.Length; i++)
			panel.Set(labels[i], AddLabel(panel, labels[i].Substring(1), (i % 2) * 70, (i / 2) * 14));
	}

	private static void SetChoice(TextChoice choice, int count, params string[] options)
	{
		choice.Set("_pointer", AddLabel(choice, "Pointer", 0, 0, ">"));
		// Given options set the count, and count is used only when there are none, so a count of 0
		// with no options makes no fields.
		var fields = new RichTextLabel[options.Length > 0 ? options.Length : count];
		for (int i = 0; i < fields.Length; i++)
		{
			fields[i] = Add<RichTextLabel>(choice, "Option", 10, 4 + i * 14);
			fields[i].Text = i < options.Length ? options[i] : string.Empty;
		}
		choice.Set("_textfields", fields);
	}

	private static PackedScene Pack(Node node)
	{
		var scene = new PackedScene();
		scene.Pack(node);
		return scene;
	}

	private static T Owned<T>(T node, Node owner) where T : Node
	{
		// An owner must be an ancestor, so this is used only on a node already added under owner.
		node.Owner = owner;
		return node;
	}

	private static Label AddLabel(Node parent, string name, float x, float y, string text = "")
	{
		var label = Add<Label>(parent, name, x, y);
		label.Text = text;
		return label;
	}

	private static T Add<T>(Node parent, string name, float x = 0, float y = 0, bool visible = true) where T : Node, new()
	{
		// Name is set before AddChild; if a sibling already has that name, the engine changes the
		// new one when it is added.
		var node = new T { Name = name };
		// Position and visibility apply only to Control and Node2D; for plain Node types such as
		// AudioStreamPlayer, x, y and visible are ignored.
		if (node is Control control) { control.Position = new Vector2(x, y); control.Visible = visible; }
		if (node is Node2D node2D) { node2D.Position = new Vector2(x, y); node2D.Visible = visible; }
		// The child goes after the parent's existing children, so the order of the calls is the
		// order of the children.
		parent.AddChild(node);
		return node;
	}
}
