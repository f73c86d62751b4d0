// Stand-in for the commercial PDF library (its Syncfusion.Pdf.Parsing types that Program.cs calls).
// The PDF work is handed to iTextSharp.LGPLv2.Core; changes are kept and written out by Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Syncfusion.Pdf;
using PdfFont = Syncfusion.Pdf.Graphics.PdfFont;
using Syncfusion.Pdf.Interactive;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : IDisposable
    {
        internal readonly string FilePath;
        internal readonly byte[] Bytes;

        // The file is read into memory once; its form and pages are read here, and each save starts from those bytes.
        public PdfLoadedDocument(string path)
        {
            FilePath = path;
            Bytes = File.ReadAllBytes(path);
            var reader = new PdfReader(Bytes);
            Form = new PdfLoadedForm(reader.AcroFields);
            Pages = new PdfLoadedPageCollection(reader.NumberOfPages);
            reader.Close();
        }

        public PdfLoadedForm Form { get; }

        public PdfLoadedPageCollection Pages { get; }

        public void Save()
        {
            Save(FilePath);
        }

        public void Save(string path)
        {
            using (var output = new FileStream(path, FileMode.Create))
            {
                var stamper = new PdfStamper(new PdfReader(Bytes), output);
                Form.Apply(stamper.AcroFields);
                for (int i = 0; i < Pages.Count; i++)
                    Pages[i].Graphics.Apply(stamper.GetOverContent(i + 1), stamper.Reader.GetCropBox(i + 1));
                stamper.FormFlattening = Form.Flatten;
                stamper.Close();
            }
        }

        // Nothing stays open: the document lives in memory.
        public void Close(bool completely) { }

        public void Dispose()
        {
            Close(true);
        }
    }

    public class PdfLoadedPageCollection
    {
        private readonly List<PdfPageBase> _pages;

        internal PdfLoadedPageCollection(int count)
        {
            _pages = Enumerable.Range(0, count).Select(i => new PdfPageBase()).ToList();
        }

        public int Count => _pages.Count;

        public PdfPageBase this[int index] => _pages[index];
    }

    public class PdfLoadedForm
    {
        private bool _applyDefaultAppearance;

        internal PdfLoadedForm(AcroFields fields)
        {
            Fields = fields.Fields.Keys.Select(name => CreateField(fields, name)).ToList();
        }

        public List<PdfField> Fields { get; }

        public bool Flatten { get; set; }

        public void SetDefaultAppearance(bool applyDefault)
        {
            _applyDefaultAppearance = applyDefault;
        }

        internal void Apply(AcroFields fields)
        {
            // A document without a form has no AcroForm dictionary to take the setting.
            if (Fields.Count > 0) fields.GenerateAppearances = !_applyDefaultAppearance;
            foreach (PdfField field in Fields) field.Apply(fields);
        }

        private static PdfField CreateField(AcroFields fields, string name)
        {
            switch (fields.GetFieldType(name))
            {
                case AcroFields.FIELD_TYPE_TEXT: return new PdfLoadedTextBoxField(name);
                case AcroFields.FIELD_TYPE_CHECKBOX: return new PdfLoadedCheckBoxField(name, OnStates(fields, name)[0]);
                case AcroFields.FIELD_TYPE_RADIOBUTTON: return new PdfLoadedRadioButtonListField(name, OnStates(fields, name));
                default: return new PdfField(name);
            }
        }

        // The "on" appearance state of each widget of the field, in the field's own order.
        private static List<string> OnStates(AcroFields fields, string name)
        {
            return fields.GetFieldItem(name).Widgets
                .Select(widget => widget.GetAsDict(PdfName.Ap)?.GetAsDict(PdfName.N))
                .Select(states => states == null ? null : states.Keys.Select(state => PdfName.DecodeName(state.ToString())).FirstOrDefault(state => state != "Off"))
                .ToList();
        }
    }

    public class PdfLoadedTextBoxField : PdfField
    {
        internal PdfLoadedTextBoxField(string name) : base(name) { }

        public PdfFont Font { get; set; }

        /// <summary>
        /// Null until set, whatever the field holds in the file, unlike Syncfusion, where Text
        /// reads the field's current value; Apply writes only what was set.
        /// </summary>
        public string Text { get; set; }

        internal override void Apply(AcroFields fields)
        {
            if (Font != null)
            {
                fields.SetFieldProperty(Name, "textfont", Font.BaseFont, null);
                fields.SetFieldProperty(Name, "textsize", Font.Size, null);
            }
            if (Text != null) fields.SetField(Name, Text);
        }
    }

    public class PdfLoadedCheckBoxField : PdfField
    {
        private readonly string _onState;
        private bool? _checked;

        internal PdfLoadedCheckBoxField(string name, string onState) : base(name)
        {
            _onState = onState;
        }

        /// <summary>
        /// Reads false until set, even for a box checked in the file, unlike Syncfusion, which
        /// reports the document's state.
        /// </summary>
        public bool Checked
        {
            get => _checked ?? false;
            set => _checked = value;
        }

        internal override void Apply(AcroFields fields)
        {
            if (_checked.HasValue) fields.SetField(Name, Checked ? _onState : "Off");
        }
    }

    public class PdfLoadedRadioButtonListField : PdfField
    {
        private readonly List<string> _onStates;
        private int _selectedIndex = -1;

        internal PdfLoadedRadioButtonListField(string name, List<string> onStates) : base(name)
        {
            _onStates = onStates;
        }

        /// <summary>
        /// Reads -1 until set, unlike Syncfusion, which reports the button selected in the
        /// document.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value < 0 || value >= _onStates.Count) throw new ArgumentOutOfRangeException(nameof(SelectedIndex));
                _selectedIndex = value;
            }
        }

        internal override void Apply(AcroFields fields)
        {
            if (_selectedIndex >= 0) fields.SetField(Name, _onStates[_selectedIndex]);
        }
    }
}
