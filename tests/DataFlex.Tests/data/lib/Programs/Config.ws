[Workspace]
Home=..\
AppSrcPath=AppSrc
BitmapPath=Bitmaps
