namespace TelraLin.ImgLib
{
	using System;
	using System.Reflection;
	using System.Resources;
	using System.Drawing;
	using System.Windows.Forms;

	public class ImageLibrary
	{
        /// <summary>
        /// Resource names of the embedded icons; their order sets the image indexes, since
        /// frmMainImages adds the images in this order and ImageIndex returns positions in this
        /// array.
        /// </summary>
        static string[] strFilenames = new string[] {
                                                    "TelraLin.ImgLib.builtinDomain.ico",
                                                    "TelraLin.ImgLib.computer.ico",
                                                    "TelraLin.ImgLib.contact.ico",
                                                    "TelraLin.ImgLib.container.ico",
                                                    "TelraLin.ImgLib.disablecomp.ico",
                                                    "TelraLin.ImgLib.dns.ico",
                                                    "TelraLin.ImgLib.folder.ico",
                                                    "TelraLin.ImgLib.group.ico",
                                                    "TelraLin.ImgLib.openfld.ico",
                                                    "TelraLin.ImgLib.organizationalUnit.ico",
                                                    "TelraLin.ImgLib.user.ico",
                                                    "TelraLin.ImgLib.usrdis.ico",
                                                    "TelraLin.ImgLib.adduser.ico",
                                                    "TelraLin.ImgLib.addgroup.ico",
                                                    "TelraLin.ImgLib.delete.ico",
                                                    "TelraLin.ImgLib.inetOrgPerson.ico",
                                                    "TelraLin.ImgLib.scrap.ico",
                                                    "TelraLin.ImgLib.volume.ico",
                                                    "TelraLin.ImgLib.refresh.ico",
                                                    "TelraLin.ImgLib.nTFRSReplicaSet.ico",
                                                    "TelraLin.ImgLib.nTFRSSettings.ico",
                                                    "TelraLin.ImgLib.domainPolicy.ico",
                                                    "TelraLin.ImgLib.rpcContainer.ico",
                                                    "TelraLin.ImgLib.printQueue.ico",
                                                    "TelraLin.ImgLib.forward.ico",
                                                    "TelraLin.ImgLib.back.ico"};
        #region frmMainImages()
        /// <summary>
        /// Builds a new ImageList on each call, loading every listed icon from the executing
        /// assembly's manifest resources.
        /// </summary>
        public static ImageList frmMainImages()
        {
            ImageList newImageList = new ImageList();
            Bitmap appImage = null;
			Assembly assembly = Assembly.GetExecutingAssembly();

            foreach (string strFilename in strFilenames) 
            {
                // Every entry in the array ends with .ico, so each one is loaded and list
                // positions stay aligned with array positions.
                if (strFilename.EndsWith(".ico")) 
                {
					// The resource name must match an embedded resource exactly; the stream from
					// GetManifestResourceStream is passed straight to the Bitmap constructor with
					// no null check.
					appImage = new Bitmap(assembly.GetManifestResourceStream(strFilename));
                    // Adding in array order makes the image at index i the icon named by
                    // strFilenames[i].
                    newImageList.Images.Add(appImage);
                }
            }
            return newImageList;
        }
        #endregion
        #region ImageIndex
        /// <summary>
        /// Maps an object type name to an index into the list built by frmMainImages, by exact
        /// file-name match, then fixed overrides, then the scrap icon as fallback.
        /// </summary>
        public static int ImageIndex(string type, ImageList images)
        {
            // Stays -1 until a match or an override sets it.
            int imageNumber = -1;
            for (int i = 0; i < strFilenames.Length; i++) 
            {
                // The comparison is case-sensitive; for example, type "user" builds
                // "TelraLin.ImgLib.user.ico", which matches at index 10.
                if (strFilenames[i] == "TelraLin.ImgLib." + type + ".ico") 
                {
                    imageNumber = i;
                }
            }
            // Types without an icon of their own are mapped here, overriding any match found
            // above; index 3 is container.ico and index 19 is nTFRSReplicaSet.ico in the array.
            switch (type)
            {
                case "dfsConfiguration":
                    imageNumber = 3;
                    break;
                case "fileLinkTracking":
                    imageNumber = 3;
                    break;
                case "linkTrackVolumeTable":
                    imageNumber = 3;
                    break;
                case "linkTrackObjectMoveTable":
                    imageNumber = 3;
                    break;
                case "msExchSystemObjectsContainer":
                    imageNumber = 3;
                    break;
                case "lostAndFound":
                    imageNumber = 3;
                    break;
                case "dnsZone":
                    imageNumber = 3;
                    break;
                case "msDS-QuotaContainer":
                    imageNumber = 3;
                    break;
                case "nTFRSSubscriptions":
                    imageNumber = 19;
                    break;
                case "nTFRSSubscriber":
                    imageNumber = 19;
                    break;
                default:
                    break;
            }
            // Types with no match and no override, such as an empty string, get the scrap icon,
            // found at index 16 by the search below.
            if (imageNumber == -1)
            {
                for (int i = 0; i < strFilenames.Length; i++) 
                {
                    if (strFilenames[i] == "TelraLin.ImgLib.scrap.ico") 
                    {
                        imageNumber = i;
                    }
                }
            }
            // This can only still be -1 if scrap.ico were taken out of the array, and callers
            // would then receive an invalid index.
            return imageNumber;
        }
        #endregion
	}
}
