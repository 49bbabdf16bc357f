// Stand-in for the phone's screen: shows the current page, the popups above it and any alert as text, and finds
// what a tap, a typed text or a pick is aimed at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    public sealed partial class Phone
    {
        const int MaxRows = 25;

        string Render()
        {
            var text = new StringBuilder();
            var page = CurrentPage;
            text.AppendLine($"=== {page?.GetType().Name} {page?.Title}");
            if (page != null)
                Write(page, text, 1);
            foreach (var popup in Roots().OfType<Rg.Plugins.Popup.Pages.PopupPage>().Reverse())
            {
                text.AppendLine($"--- popup {popup.GetType().Name}");
                Write(popup, text, 1);
            }
            foreach (var alert in PhoneScreen.Alerts)
                text.AppendLine("*** " + AlertText(alert));
            foreach (var line in TakeOutput())
                text.AppendLine("> " + line);
            return text.ToString();
        }

        static string AlertText(object alert)
        {
            if (alert is AlertArguments a)
                return $"alert: {a.Title} | {a.Message} [{a.Accept}]" + (a.Cancel != null ? $" [{a.Cancel}]" : "");
            var s = (ActionSheetArguments)alert;
            return $"choose: {s.Title} " + string.Join(" ", s.Buttons.Select(b => $"[{b}]")) + (s.Cancel != null ? $" [{s.Cancel}]" : "");
        }

        static bool Shown(Element e) => !(e is VisualElement v) || v.IsVisible;

        static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : e.StyleId + ": ";

        static string Describe(Element e)
        {
            switch (e)
            {
                case Label l:
                    var t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    return string.IsNullOrWhiteSpace(t) ? null : Name(l) + t.Replace("\n", " / ");
                case Button b:
                    return $"[{Name(b)}{(string.IsNullOrEmpty(b.Text) ? "img:" + (b.ImageSource as FileImageSource)?.File : b.Text)}]" + (b.IsEnabled ? "" : " (disabled)");
                case SearchBar sb:
                    return $"<{Name(sb)}search {sb.Placeholder}: {sb.Text}>";
                case Entry en:
                    return $"<{Name(en)}{en.Placeholder}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}>";
                case Editor ed:
                    return $"<{Name(ed)}{ed.Text}>";
                case Picker p:
                    return $"{{{Name(p)}{(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : p.SelectedItem ?? "-")} of {string.Join(", ", p.Items)}}}";
                case Switch sw:
                    return $"({Name(sw)}{(sw.IsToggled ? "on" : "off")})";
                case ActivityIndicator ai:
                    return ai.IsRunning ? "(busy)" : null;
                case WebView w:
                    return "web: " + (w.Source as UrlWebViewSource)?.Url;
                case Image i when i.StyleId != null || !i.BackgroundColor.IsDefault:
                    return $"{Name(i)}image {(i.Source as FileImageSource)?.File} {Hex(i.BackgroundColor)}";
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !string.IsNullOrEmpty(v.StyleId):
                    return $"[{v.StyleId}]";
            }
            var toggle = e.GetType().GetProperty("IsChecked");
            if (toggle != null)
                return $"({Name(e)}{(Equals(toggle.GetValue(e), true) ? "checked" : "unchecked")})";
            return null;
        }

        static string Hex(Color c) => c.IsDefault ? "" : c.ToHex();

        static void Write(Element e, StringBuilder text, int depth)
        {
            if (!Shown(e))
                return;
            var line = Describe(e);
            if (line != null)
                text.Append(' ', depth * 2).AppendLine(line);
            if (e is ListView list)
            {
                foreach (var row in Rows(list).Take(MaxRows))
                    text.Append(' ', depth * 2).AppendLine("| " + row.Text);
                int count = Rows(list).Count();
                if (count > MaxRows)
                    text.Append(' ', depth * 2).AppendLine($"| ... {count - MaxRows} more rows");
                return;
            }
            foreach (var child in Children(e))
                Write(child, text, depth + 1);
        }

        static IEnumerable<Element> Children(Element e) => ((IElementController)e).LogicalChildren;

        static IEnumerable<Element> Descendants(Element e)
        {
            yield return e;
            if (!Shown(e))
                yield break;
            foreach (var child in Children(e).SelectMany(Descendants))
                yield return child;
        }

        static string Flatten(Element e)
        {
            var text = new StringBuilder();
            foreach (var line in Descendants(e).Select(Describe).Where(l => l != null))
                text.Append(line).Append("  ");
            return text.ToString().Trim();
        }

        sealed class Row
        {
            public string Text;
            public int Group, Index;
            public Cell Cell;
        }

        /// <summary>The list's rows as a renderer would make them: group headers, then the item cells.</summary>
        static IEnumerable<Row> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++)
                    yield return new Row { Text = CellText(items[i]), Group = -1, Index = i, Cell = items[i] };
                yield break;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                yield return new Row { Text = "# " + CellText(group.HeaderContent), Group = g, Index = -1, Cell = group.HeaderContent };
                for (int i = 0; i < group.Count; i++)
                    yield return new Row { Text = CellText(group[i]), Group = g, Index = i, Cell = group[i] };
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case ViewCell v: return Flatten(v.View);
                case TextCell t: return t.Text + " " + t.Detail;
                default: return cell?.BindingContext?.ToString();
            }
        }

        static bool Matches(Element e, string target)
        {
            if (string.Equals(e.StyleId, target, StringComparison.OrdinalIgnoreCase) || string.Equals(e.AutomationId, target, StringComparison.OrdinalIgnoreCase))
                return true;
            switch (e)
            {
                case Button b:
                    return string.Equals(b.Text?.Trim(), target, StringComparison.OrdinalIgnoreCase)
                        || string.Equals((b.ImageSource as FileImageSource)?.File, target, StringComparison.OrdinalIgnoreCase);
                case Label l:
                    return string.Equals(l.Text?.Trim(), target, StringComparison.OrdinalIgnoreCase);
                case Entry en:
                    return string.Equals(en.Placeholder, target, StringComparison.OrdinalIgnoreCase);
                case SearchBar sb:
                    return string.Equals(sb.Placeholder, target, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        T Find<T>(string target) where T : Element
        {
            return Roots().SelectMany(r => Descendants(r).Where(Shown)).OfType<T>().FirstOrDefault(e => Matches(e, target))
                ?? throw new InvalidOperationException($"nothing called '{target}' on the screen");
        }

        void Tap(string target)
        {
            var alert = PhoneScreen.Alerts.FirstOrDefault();
            if (alert != null)
            {
                PhoneScreen.Answer(alert, target);
                return;
            }
            foreach (var root in Roots())
            {
                foreach (var e in Descendants(root).Where(Shown))
                {
                    if (e is ListView list)
                    {
                        var row = Rows(list).FirstOrDefault(r => (r.Index >= 0 || Tappable(r.Cell) != null) && r.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
                        if (row != null)
                        {
                            if (Tappable(row.Cell) is View view)
                                Activate(view);
                            else
                                list.NotifyRowTapped(Math.Max(row.Group, 0), row.Index, row.Cell);
                            return;
                        }
                        continue;
                    }
                    if (TapRow(e, target))
                        return;
                    if (!Matches(e, target) && !(e is View && Flatten(e) == target))
                        continue;
                    if (Activate(e) || (e is View v && Overlay(v) is View top && Activate(top)))
                        return;
                }
            }
            throw new InvalidOperationException($"nothing to tap called '{target}'");
        }

        /// <summary>A view in the row that takes taps itself (a finger on the row reaches it, not the list).</summary>
        static View Tappable(Cell cell) => (cell as ViewCell)?.View is View v
            ? Descendants(v).OfType<View>().FirstOrDefault(d => d.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) : null;

        /// <summary>Taps what a finger on this element reaches: the element or the nearest parent that takes taps.</summary>
        static bool Activate(Element e)
        {
            for (var target = e; target != null; target = target.Parent)
            {
                switch (target)
                {
                    case Button b:
                        if (!b.IsEnabled) return true;
                        ((IButtonController)b).SendClicked();
                        return true;
                    case Switch sw:
                        sw.IsToggled = !sw.IsToggled;
                        return true;
                    // InputTransparent is not checked, so a tap recognizer on a view marked
                    // InputTransparent fires here. On a device the touch passes through that view
                    // to what lies below it.
                    case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        // Every tap recognizer on the view fires, whatever its
                        // NumberOfTapsRequired. On a device a single tap fires only the
                        // recognizers that need one tap.
                        foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            g.SendTapped(v);
                        return true;
                }
                var toggle = target.GetType().GetProperty("IsChecked");
                if (toggle != null && toggle.CanWrite)
                {
                    toggle.SetValue(target, !Equals(toggle.GetValue(target), true));
                    return true;
                }
                if (target is Page)
                    break;
            }
            return false;
        }

        /// <summary>The topmost later sibling in the same grid cell that takes taps (a transparent view laid over it).</summary>
        static View Overlay(View v) => (v.Parent as Grid)?.Children.SkipWhile(c => c != v).Skip(1).LastOrDefault(c => c.IsVisible
            && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && Covers(Grid.GetRow(c), Grid.GetRowSpan(c), Grid.GetRow(v))
            && Covers(Grid.GetColumn(c), Grid.GetColumnSpan(c), Grid.GetColumn(v)));

        static bool Covers(int start, int span, int at) => start <= at && at < start + span;

        /// <summary>Rows of the item views that are not a Xamarin.Forms ListView (Syncfusion's list view).</summary>
        static bool TapRow(Element e, string target)
        {
            var tap = e.GetType().GetMethod("TapItem");
            if (tap == null || !(e.GetType().GetProperty("ItemsSource")?.GetValue(e) is IEnumerable items))
                return false;
            int index = 0;
            foreach (var view in Children(e))
            {
                if (Flatten(view).IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    tap.Invoke(e, new object[] { index });
                    return true;
                }
                index++;
            }
            return false;
        }

        void Type(string target, string text)
        {
            var view = Find<InputView>(target);
            // The whole text is set at once, so TextChanged is raised once and the view's keyboard
            // kind has no effect. On a device each keystroke changes the text, and a numeric
            // keyboard, for example, offers no letters.
            view.Text = text;
        }

        void Enter(string target)
        {
            var view = Find<InputView>(target);
            if (view is SearchBar bar)
                bar.OnSearchButtonPressed();
            else if (view is Entry entry)
                entry.SendCompleted();
        }

        void Pick(string target, string item)
        {
            var picker = Find<Picker>(target);
            int index = picker.Items.IndexOf(item);
            if (index < 0)
                throw new InvalidOperationException($"'{item}' is not in {string.Join(", ", picker.Items)}");
            picker.SelectedIndex = index;
        }

        /// <summary>Scrolls the list to its end: the last row's cell appears.</summary>
        void Scroll(string target)
        {
            var list = Find<ListView>(target);
            var last = Rows(list).LastOrDefault(r => r.Index >= 0);
            // Only the last item's cell gets its appearing event. On a device, the cells between
            // the first screenful and the end also raise it as they come into view.
            if (last != null)
                list.SendCellAppearing(last.Cell);
        }
    }
}
