/*
 * Maps a file-type code string to a new 32-pixel-wide WPF Image showing the matching icon, for use
 * as a one-way binding converter. Convert checks that the value is a string, then a switch picks
 * an icon path. Every branch repeats the same steps: create an Image, set its width, build a
 * BitmapImage between BeginInit and EndInit from a relative URI, then assign it as the Source.
 * Codes ending in _SIG have their own icons, INI shares TXT's icon, and any unmatched string gets
 * a generic file icon. ConvertBack refuses to convert.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace ZaldeVel.Convertor
{
	/// <summary>
	/// Holds no fields, so one instance can serve any number of bindings, and each Convert result
	/// depends only on its value argument.
	/// </summary>
	public class ObjectTypeToImageConverter : IValueConverter
	{
		/// <summary>
		/// targetType, parameter and culture are ignored. The result is null for anything that is
		/// not a string; for every string it is an Image, never a path or a string.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // Every branch applies this value as the Image Width and leaves Height unset, so
            // changing this one local resizes all icons.
            int imageWidth = 32;
            // Exact type test. Null, or a boxed non-string such as an int or an enum value, yields
            // null, so the target gets nothing rather than the generic icon.
            if (value == null || value.GetType() != typeof(String))
				return null;
			string sType = (string)value;
			// String switch matching is ordinal and case-sensitive. "pdf" or " PDF" reaches
			// default and gets FILIcon.png, not the PDF icon.
			switch(sType)
			{
                case "JPG":
                    // A new Image is built on every call because a WPF element can have only one
                    // visual parent; a single shared instance could not appear in several rows at
                    // once.
                    Image jpgImage = new Image();
                    jpgImage.Width = imageWidth;
                    BitmapImage jPGbi = new BitmapImage();
                    // UriSource must be set between BeginInit and EndInit. Changing BitmapImage
                    // properties after EndInit throws InvalidOperationException.
                    jPGbi.BeginInit();
                    jPGbi.UriSource = new System.Uri("/Images/iconJPG.png", UriKind.Relative);
                    jPGbi.EndInit();
                    jpgImage.Source = jPGbi;
                    return jpgImage;
                // Same steps as the JPG branch with a different icon. Branches differ only in the
                // case label, local names and PNG path, so adding a type means copying one branch
                // and changing those three.
                case "JSF":
                    Image jsfImage = new Image();
                    jsfImage.Width = imageWidth;
                    BitmapImage jsfbi = new BitmapImage();
                    jsfbi.BeginInit();
                    jsfbi.UriSource = new System.Uri("/Images/iconJSF.png", UriKind.Relative);
                    jsfbi.EndInit();
                    jsfImage.Source = jsfbi;
                    return jsfImage;
                // Stacked labels with no statements between them, so both "INI" and "TXT" run this
                // branch and show iconTXT.png.
                case "INI":
                case "TXT":
                    Image txtImage = new Image();
                    txtImage.Width = imageWidth;
                    BitmapImage txtbi = new BitmapImage();
                    txtbi.BeginInit();
                    txtbi.UriSource = new System.Uri("/Images/iconTXT.png", UriKind.Relative);
                    txtbi.EndInit();
                    txtImage.Source = txtbi;
                    return txtImage;
                // "INI_SIG" and "TXT_SIG" share iconTXT_SIG.png, while each later _SIG label gets
                // its own PNG.
                case "INI_SIG":
                case "TXT_SIG":
                    Image txtsigImage = new Image();
                    txtsigImage.Width = imageWidth;
                    BitmapImage txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconTXT_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    txtsigImage.Source = txtsigbi;
                    return txtsigImage;
                case "DOC":
                    Image docImage = new Image();
                    docImage.Width = imageWidth;
                    BitmapImage docbi = new BitmapImage();
                    docbi.BeginInit();
                    docbi.UriSource = new System.Uri("/Images/iconDOC.png", UriKind.Relative);
                    docbi.EndInit();
                    docImage.Source = docbi;
                    return docImage;
                case "DOC_SIG":
                    Image docsigImage = new Image();
                    docsigImage.Width = imageWidth;
                    // txtsigbi is the local declared in the INI_SIG/TXT_SIG branch. All switch
                    // sections share one scope in C#, so it is only reassigned here. Removing or
                    // renaming that declaration breaks this branch and the other _SIG branches
                    // that reuse it.
                    txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconDOC_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    docsigImage.Source = txtsigbi;
                    return docsigImage;
                case "PDF":
                    Image pdfImage = new Image();
                    pdfImage.Width = imageWidth;
                    BitmapImage pdfbi = new BitmapImage();
                    pdfbi.BeginInit();
                    pdfbi.UriSource = new System.Uri("/Images/iconPDF.png", UriKind.Relative);
                    pdfbi.EndInit();
                    pdfImage.Source = pdfbi;
                    return pdfImage;
                case "PDF_SIG":
                    Image pdfsigImage = new Image();
                    pdfsigImage.Width = imageWidth;
                    txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconPDF_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    pdfsigImage.Source = txtsigbi;
                    return pdfsigImage;
                case "RTF":
                    Image rtfImage = new Image();
                    rtfImage.Width = imageWidth;
                    BitmapImage rtfbi = new BitmapImage();
                    rtfbi.BeginInit();
                    rtfbi.UriSource = new System.Uri("/Images/iconRTF.png", UriKind.Relative);
                    rtfbi.EndInit();
                    rtfImage.Source = rtfbi;
                    return rtfImage;
                case "RTF_SIG":
                    Image rtfsigImage = new Image();
                    rtfsigImage.Width = imageWidth;
                    txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconRTF_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    rtfsigImage.Source = txtsigbi;
                    return rtfsigImage;
                case "WMA":
                    Image wmaImage = new Image();
                    wmaImage.Width = imageWidth;
                    BitmapImage wmabi = new BitmapImage();
                    wmabi.BeginInit();
                    wmabi.UriSource = new System.Uri("/Images/iconWMA.png", UriKind.Relative);
                    wmabi.EndInit();
                    wmaImage.Source = wmabi;
                    return wmaImage;
                case "WMA_SIG":
                    Image wmasigImage = new Image();
                    wmasigImage.Width = imageWidth;
                    txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconWMA_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    wmasigImage.Source = txtsigbi;
                    return wmasigImage;
                // JPG, JSF, SNP, XYZ, ANT, EKG and DCM have no _SIG label, so for example
                // "SNP_SIG" falls to default and gets the generic icon.
                case "SNP":
                    Image snpImage = new Image();
                    snpImage.Width = imageWidth;
                    BitmapImage snpbi = new BitmapImage();
                    snpbi.BeginInit();
                    snpbi.UriSource = new System.Uri("/Images/iconSNP.png", UriKind.Relative);
                    snpbi.EndInit();
                    snpImage.Source = snpbi;
                    return snpImage;
                case "XYZ":
                    Image xyzImage = new Image();
                    xyzImage.Width = imageWidth;
                    BitmapImage xyzbi = new BitmapImage();
                    xyzbi.BeginInit();
                    xyzbi.UriSource = new System.Uri("/Images/iconXYZ.png", UriKind.Relative);
                    xyzbi.EndInit();
                    xyzImage.Source = xyzbi;
                    return xyzImage;
                case "HTM":
                    Image htmImage = new Image();
                    htmImage.Width = imageWidth;
                    BitmapImage htmbi = new BitmapImage();
                    htmbi.BeginInit();
                    htmbi.UriSource = new System.Uri("/Images/iconHTM.png", UriKind.Relative);
                    htmbi.EndInit();
                    htmImage.Source = htmbi;
                    return htmImage;
                case "HTM_SIG":
                    Image htmsigImage = new Image();
                    htmsigImage.Width = imageWidth;
                    txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconHTM_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    htmsigImage.Source = txtsigbi;
                    return htmsigImage;
                case "ANT":
                    Image antImage = new Image();
                    antImage.Width = imageWidth;
                    BitmapImage antbi = new BitmapImage();
                    antbi.BeginInit();
                    antbi.UriSource = new System.Uri("/Images/iconANT.png", UriKind.Relative);
                    antbi.EndInit();
                    antImage.Source = antbi;
                    return antImage;
                case "EKG":
                    Image ekgImage = new Image();
                    ekgImage.Width = imageWidth;
                    BitmapImage ekgbi = new BitmapImage();
                    ekgbi.BeginInit();
                    ekgbi.UriSource = new System.Uri("/Images/iconEKG.png", UriKind.Relative);
                    ekgbi.EndInit();
                    ekgImage.Source = ekgbi;
                    return ekgImage;
                case "TIF":
                    Image tifImage = new Image();
                    tifImage.Width = imageWidth;
                    BitmapImage tifbi = new BitmapImage();
                    tifbi.BeginInit();
                    tifbi.UriSource = new System.Uri("/Images/iconTIF.png", UriKind.Relative);
                    tifbi.EndInit();
                    tifImage.Source = tifbi;
                    return tifImage;
                case "TIF_SIG":
                    Image tifsigImage = new Image();
                    tifsigImage.Width = imageWidth;
                    txtsigbi = new BitmapImage();
                    txtsigbi.BeginInit();
                    txtsigbi.UriSource = new System.Uri("/Images/iconTIF_SIG.png", UriKind.Relative);
                    txtsigbi.EndInit();
                    tifsigImage.Source = txtsigbi;
                    return tifsigImage;
                case "DCM":
                    Image dcmImage = new Image();
                    dcmImage.Width = imageWidth;
                    BitmapImage dcmbi = new BitmapImage();
                    dcmbi.BeginInit();
                    dcmbi.UriSource = new System.Uri("/Images/iconDCM.png", UriKind.Relative);
                    dcmbi.EndInit();
                    dcmImage.Source = dcmbi;
                    return dcmImage;
                // Catches every unlisted string, including the empty string and lowercase codes.
                // This is why every string input ends in an Image.
                default:
                    Image fileTypeImage = new Image();
                    // The fallback keeps the same 32-pixel width as the typed icons.
                    fileTypeImage.Width = imageWidth;
                    BitmapImage filebi = new BitmapImage();
                    filebi.BeginInit();
                    filebi.UriSource = new System.Uri("/Images/FILIcon.png", UriKind.Relative);
                    filebi.EndInit();
                    fileTypeImage.Source = filebi;
                    return fileTypeImage;
			}
		}

		/// <summary>
		/// Bindings using this converter must be one-way; a binding that pushes a value back to the
		/// source ends in NotSupportedException.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
