[Workspace]
Home=..\
AppSrcPath=AppSrc
DataPath=data
BitmapPath=Bitmaps
FileList=data\filelist.cfg
Description=Order entry
